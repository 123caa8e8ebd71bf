using System.Diagnostics;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Xunit;

namespace Intel.PVT.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void TracerBracketsTheOperationAndLoggerWritesCategoryAndPriority()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                using (new Tracer("Module"))
                {
                    Logger.Write("inside", "Module", 1);
                }
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            string[] lines = writer.ToString().Trim().Split('\n');
            Assert.Equal(3, lines.Length);
            Assert.Contains("Start Trace: Module", lines[0]);
            Assert.Contains("[Module] (1) inside", lines[1]);
            Assert.Contains("End Trace: Module", lines[2]);
        }
    }
}
