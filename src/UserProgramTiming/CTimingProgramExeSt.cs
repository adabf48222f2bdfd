/*
 * Public status record passed with status events; a new one reads as stopped, with no name and a
 * timed (0) origin.
 */
namespace SelmeTro.UserProgramTiming
{
    public class CTimingProgramExeSt
    {
        public ProgramExeStEnum pesE;
        public string programName;
        /// <summary>
        /// ProgramProcess sets 0 for runs started by the schedule and 1 for runs started by
        /// ExecuteSpeicfyProgaram.
        /// </summary>
        public int manualOrAutoProgram;
        public bool writeSingleProgramFlag;

        public CTimingProgramExeSt()
        {
            pesE = ProgramExeStEnum.PROGRAM_STOP;
            programName = null;
            manualOrAutoProgram = 0;
            writeSingleProgramFlag = false;
        }
    }
}
