using System.Text;
using SelmeTro;
using Xunit;

namespace SelmeTro.Tests
{
    public class OperationLogTests
    {
        [Fact]
        public void WriteLogAppendsTimeCommaTextToTheDaysFileUnderOpLogs()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "op_logs\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            string text = "test entry " + Guid.NewGuid().ToString("N");

            try
            {
                CCommParameter.LogInstance.WriteLog(text);

                string line = File.ReadAllLines(path, Encoding.UTF8).Last();
                // OperationLog.xaml.cs splits each line on ',' into the time and the text.
                string[] parts = line.Split(',');
                Assert.True(DateTime.TryParse(parts[0], out _));
                Assert.Equal(" " + text, parts[1]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
