using System;
using System.IO;
using PridaDex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PridaDex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Smoke()
        {
            ExceptionHandler.Activate();
            var o = ExceptionHandler.CurrentNorteRenOptions;
            string dir = Path.Combine(Path.GetTempPath(), "pdx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            o.OutputPath = dir;
            o.ExceptionDialogType = ExceptionDialogType.edtNone;
            o.LogOptions = LogOptions.loNone;
            try { throw new InvalidOperationException("boom"); }
            catch (Exception e) { ExceptionHandler.HandleException(e); }
            Console.WriteLine(o.LogFileName()); Console.WriteLine(File.ReadAllText(o.LogFileName()));
            Assert.True(File.Exists(o.LogFileName()));
        }
    }
}
