using System;
using System.IO;
using System.Runtime.CompilerServices;
using EZ_USB.TLComLib;
using EZ_USB.TLComLib.LEDControl;
using Xunit;

// The tests share the process's current folder and the one tower light.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EZ_USB.Tests
{
    public class EZ_TLComTests
    {
        [Fact]
        public void FirstUseWritesTheEmbeddedLansaNexIntoTheCurrentFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string previous = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            // The static constructor runs once per AppDomain, so it runs in a new one.
            AppDomain domain = AppDomain.CreateDomain("Load", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                Environment.CurrentDirectory = folder;
                domain.DoCallBack(InitializeEZ_TLCom);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                AppDomain.Unload(domain);
            }
            Assert.Equal(File.ReadAllBytes(typeof(MelneTix.LansaNex).Assembly.Location), File.ReadAllBytes(Path.Combine(folder, "LansaNex.dll")));
            Directory.Delete(folder, true);
        }

        static void InitializeEZ_TLCom()
        {
            RuntimeHelpers.RunClassConstructor(typeof(EZ_TLCom).TypeHandle);
        }

        [Fact]
        public void SendBeforeOpenThrowsNotOpen()
        {
            using (EZ_TLCom tl = new EZ_TLCom())
            {
                TLCommandTests.AssertError(TLCfgErrDefine.ERROR_USBCOM_NOTOPEN, () => tl.SendCMD(new LedSetting()));
            }
        }
    }
}
