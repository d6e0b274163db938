/*
 * Exercises EZ_TLCom against a tower light whose presence the tests control. It covers opening,
 * sending LED and buzzer settings and reading them back through StatusRead, the reset on
 * Open(true), failures when the light is unplugged or LansaNex.dll is missing, self-closing after
 * a failed write, disposal and UnloadModule. Unplug flips an environment variable, and some tests
 * change the process's current folder, so each test restores both in a finally block, and the
 * assembly attribute keeps tests from running at once.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using EZ_USB.TLComLib;
using EZ_USB.TLComLib.LEDControl;
using Xunit;

// The tests share the process's current folder and the one tower light.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EZ_USB.Tests
{
    public class EZ_TLComTests
    {
        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string file, int mode);
        /// <summary>
        /// RTLD_NOLOAD makes dlopen return a handle only for a library that is already loaded,
        /// without loading it.
        /// </summary>
        const int RTLD_NOW = 2, RTLD_NOLOAD = 4;

        // The stand-in tower light counts as unplugged while TOWERLIGHT_UNPLUGGED is set.
        static void Unplug(bool unplugged)
        {
            // Null deletes the variable rather than leaving it empty, which plugs the light back
            // in.
            Environment.SetEnvironmentVariable("TOWERLIGHT_UNPLUGGED", unplugged ? "1" : null);
        }

        /// <summary>
        /// Turns the fields SendCMD filled in into one string: tone, volume and pattern for the
        /// buzzer, otherwise red, green, blue and pattern, for example "ON OFF OFF ON".
        /// </summary>
        static string Status(EZ_TLCom tl, TLEnum.SRD_KND kind)
        {
            StatusRead status = new StatusRead { Kind = kind };
            tl.SendCMD(status);
            return kind == TLEnum.SRD_KND.BUZZER
                ? $"{status.Tone} {status.Volume} {status.BuzPattern}"
                : $"{status.RedStatus} {status.GreenStatus} {status.BlueStatus} {status.LedPattern}";
        }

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
                // Runs with the empty folder as current directory, so the class constructor writes
                // LansaNex.dll there.
                domain.DoCallBack(InitializeEZ_TLCom);
            }
            finally
            {
                // Restored before the unload, so later tests keep the usual folder even if the
                // callback throws.
                Environment.CurrentDirectory = previous;
                AppDomain.Unload(domain);
            }
            // The written file must match, byte for byte, the assembly that defines
            // MelneTix.LansaNex.
            Assert.Equal(File.ReadAllBytes(typeof(MelneTix.LansaNex).Assembly.Location), File.ReadAllBytes(Path.Combine(folder, "LansaNex.dll")));
            Directory.Delete(folder, true);
        }

        static void InitializeEZ_TLCom()
        {
            // Forces the static constructor without creating an instance.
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

        [Fact]
        public void SetsLayersAndBuzzerAndReadsThemBack()
        {
            using (EZ_TLCom tl = new EZ_TLCom())
            {
                Assert.True(tl.Open());
                Assert.True(tl.IsOpen());
                Assert.Equal(0, tl.GetLastError());
                tl.SendCMD(new LedSetting { LayerNo = TLEnum.LED_LYE.ONE, RedStatus = TLEnum.LED.ON, Pattern = TLEnum.LED_PTN.ON });
                tl.SendCMD(new LedSetting { LayerNo = TLEnum.LED_LYE.THREE, GreenStatus = TLEnum.LED.DUTY, BlueStatus = TLEnum.LED.ON, Pattern = TLEnum.LED_PTN.BLINK_2 });
                tl.SendCMD(new BuzzerSetting { Tone = TLEnum.BZR_TON.LOW, Volume = TLEnum.BZR_VOL.MID, Pattern = TLEnum.BZR_PTN.PTN_3 });

                Assert.Equal("ON OFF OFF ON", Status(tl, TLEnum.SRD_KND.LED_01));
                // Colours left unset read back as OFF, so layer three gives red OFF, green DUTY,
                // blue ON, pattern BLINK_2.
                Assert.Equal("OFF DUTY ON BLINK_2", Status(tl, TLEnum.SRD_KND.LED_03));
                Assert.Equal("LOW MID PTN_3", Status(tl, TLEnum.SRD_KND.BUZZER));
            }
        }

        [Fact]
        public void OpenWithInitialTurnsEverythingOff()
        {
            using (EZ_TLCom tl = new EZ_TLCom())
            {
                Assert.True(tl.Open());
                tl.SendCMD(new LedSetting { LayerNo = TLEnum.LED_LYE.TWO, RedStatus = TLEnum.LED.ON, BlueStatus = TLEnum.LED.ON, Pattern = TLEnum.LED_PTN.BLINK_1 });
                tl.SendCMD(new BuzzerSetting { Volume = TLEnum.BZR_VOL.SML, Pattern = TLEnum.BZR_PTN.PTN_1 });
            }
            using (EZ_TLCom tl = new EZ_TLCom())
            {
                // The first instance left layer two lit and the buzzer running; after Open(true),
                // every layer reads all OFF and the buzzer's pattern is OFF, with tone and volume
                // at HI and BIG.
                Assert.True(tl.Open(true));
                Assert.Equal("OFF OFF OFF OFF", Status(tl, TLEnum.SRD_KND.LED_01));
                Assert.Equal("OFF OFF OFF OFF", Status(tl, TLEnum.SRD_KND.LED_02));
                Assert.Equal("OFF OFF OFF OFF", Status(tl, TLEnum.SRD_KND.LED_03));
                Assert.Equal("HI BIG OFF", Status(tl, TLEnum.SRD_KND.BUZZER));
            }
        }

        [Fact]
        public void OpenFailsWithoutTheTowerLightOrLansaNex()
        {
            using (EZ_TLCom tl = new EZ_TLCom())
            {
                Unplug(true);
                try
                {
                    // With the light unplugged, Open returns false rather than throwing, and
                    // GetLastError gives LansaNex's ERR_NO_MORE_ITEMS.
                    Assert.False(tl.Open());
                    Assert.False(tl.IsOpen());
                    Assert.Equal((int)MelneTix.LansaNex.ERR_NO_MORE_ITEMS, tl.GetLastError());
                }
                finally
                {
                    Unplug(false);
                }

                string previous = Environment.CurrentDirectory;
                Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
                try
                {
                    // In a new empty folder LansaNex.dll is not found, and Open throws
                    // ERROR_APPLI_EXCEPTION instead of returning false.
                    TLCommandTests.AssertError(TLCfgErrDefine.ERROR_APPLI_EXCEPTION, () => tl.Open());
                }
                finally
                {
                    Environment.CurrentDirectory = previous;
                }
            }
        }

        [Fact]
        public void FailedWriteThrowsTheWriteErrorAndCloses()
        {
            using (EZ_TLCom tl = new EZ_TLCom())
            {
                Assert.True(tl.Open());
                // Unplugging after a successful Open makes the next write fail; its ErrorID is
                // LansaNex's write-pipe base plus the Win32 error code.
                Unplug(true);
                try
                {
                    // ERROR_GEN_FAILURE (31) from WinUsb_WritePipe.
                    TLCommandTests.AssertError(MelneTix.LansaNex.ERR_WR_W32_WINUSB_WRITEPIPE_ERROR + 31, () => tl.SendCMD(new LedSetting()));
                    Assert.False(tl.IsOpen());
                }
                finally
                {
                    Unplug(false);
                }
            }
        }

        [Fact]
        public void IsConnectedFollowsTheTowerLight()
        {
            using (EZ_TLCom tl = new EZ_TLCom())
            {
                Assert.True(tl.IsConnected());
                Assert.True(tl.Open());
                Unplug(true);
                try
                {
                    // IsConnected works before Open; after unplugging, it and IsOpen both report
                    // false with no send in between.
                    Assert.False(tl.IsConnected());
                    Assert.False(tl.IsOpen());
                }
                finally
                {
                    Unplug(false);
                }
            }
        }

        [Fact]
        public void SendAfterDisposeThrowsNull()
        {
            EZ_TLCom tl = new EZ_TLCom();
            Assert.True(tl.Open());
            tl.Dispose();
            // After Dispose a send throws ERROR_USBCOM_NULL, not the ERROR_USBCOM_NOTOPEN of an
            // instance never opened.
            TLCommandTests.AssertError(TLCfgErrDefine.ERROR_USBCOM_NULL, () => tl.SendCMD(new BuzzerSetting()));
        }

        [Fact]
        public void UnloadModuleFreesTheLoadedModuleOfThatName()
        {
            Assert.NotEqual(IntPtr.Zero, dlopen("libanl.so.1", RTLD_NOW));
            EZ_TLCom.UnloadModule("libanl.so.1");
            // The test loaded libanl.so.1 itself, so a zero handle from the probe shows
            // UnloadModule freed it by file name.
            Assert.Equal(IntPtr.Zero, dlopen("libanl.so.1", RTLD_NOW | RTLD_NOLOAD));
        }
    }
}
