/*
 * Holds one program name paired with its stop time string, both set together; ProgramProcess
 * queues these to stop timed runs at that time.
 */
namespace SelmeTro.UserProgramTiming
{
    public class CTImProgramEndParameter
    {
        private string programName;
        private string exeTime;

        public string GetProgramName()
        {
            return programName;
        }

        public string GetProgramExetime()
        {
            return exeTime;
        }

        /// <summary>
        /// The time is kept as given, in the "hh:mm:ss" form that TimesGetSec parses.
        /// </summary>
        public void SetProgramPara(string name, string time)
        {
            programName = name;
            exeTime = time;
        }

        public CTImProgramEndParameter()
        {
            programName = null;
            exeTime = null;
        }
    }
}
