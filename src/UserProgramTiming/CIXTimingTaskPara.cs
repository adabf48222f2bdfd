namespace SelmeTro.UserProgramTiming
{
    /// <summary>
    /// Parameters for importing timing programs: the target context, the name of its task, the
    /// source file, a program index and a count of programs.
    /// </summary>
    public class CIXTimingTaskPara
    {
        public CUserTimingContext utC;
        public string taskName;
        public string fileName;
        public int programIndex;
        public int importProgramCtn;
    }
}
