namespace JalreLio.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;
    using Xunit;

    // One class, so that the cases run in turn: the machine-wide key is shared.
    public class ProgramTests
    {
        const string SystemStatistickey = "System Statistic";

        const string HECRAS410HKLMKey = @"Software\ValdaVo\GeoHECRAS\SOLNEVEL2304\Projects";

        static string Key(string enginePath, string engineName)
        {
            return string.Format(@"Software\VB and VBA Program Settings\{0}\{1}\projects", enginePath, engineName);
        }

        static void Seed(RegistryKey root, string key, string value)
        {
            using (var regKey = root.CreateSubKey(key))
            {
                regKey.SetValue(SystemStatistickey, value);
                regKey.Flush();
            }
        }

        static object Read(string key)
        {
            using (var regKey = Registry.CurrentUser.OpenSubKey(key))
            {
                return regKey == null ? null : regKey.GetValue(SystemStatistickey);
            }
        }

        static void Delete(RegistryKey root, params string[] keys)
        {
            foreach (var key in keys)
            {
                root.DeleteSubKeyTree(key, false);
            }
        }

        // Starts the built program under Mono as a user would; Mono splits the arguments with
        // shell rules, so backslashes are doubled.
        static int Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalreLio.exe");
            var arguments = string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a.Replace(@"\", @"\\") + "\""));
            using (var process = Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void SixArgumentsShiftTheSourceValueByTheVersionDifference()
        {
            var source = Key(@"JalreLio Tests\4.1.0", "SOURCE");
            var target = Key(@"JalreLio Tests\5.0.1", "SHIFTED");
            try
            {
                Seed(Registry.CurrentUser, source, "1000");
                Assert.Equal(0, Run(@"JalreLio Tests\4.1.0", "SOURCE", "100", @"JalreLio Tests\5.0.1", "SHIFTED", "130"));
                Assert.Equal("1030", Read(target));
            }
            finally
            {
                Delete(Registry.CurrentUser, source, target);
            }
        }

        [Fact]
        public void NoArgumentsUseTheDefaults()
        {
            var source = Key(@"C:\Program Files (x86)\CivilGEO\GeoHECRAS\HEC-RAS Engines\4.1.0", "SOLNEVEL2304");
            var target = Key(@"C:\Program Files (x86)\CivilGEO\GeoHECRAS\HEC-RAS Engines\5.0.1", "SOLNEVEL501");
            try
            {
                Seed(Registry.CurrentUser, source, "1000");
                Assert.Equal(0, Run());
                Assert.Equal("1091", Read(target));
            }
            finally
            {
                Delete(Registry.CurrentUser, source, target);
            }
        }

        [Fact]
        public void MachineWideValueIsShiftedFrom410()
        {
            var target = Key(@"JalreLio Tests\5.0.1", "FROM MACHINE");
            try
            {
                Seed(Registry.LocalMachine, HECRAS410HKLMKey, "2000");
                Assert.Equal(0, Run(@"JalreLio Tests\none", "SOURCE", "100", @"JalreLio Tests\5.0.1", "FROM MACHINE", "501"));
                Assert.Equal("2091", Read(target));
            }
            finally
            {
                Delete(Registry.LocalMachine, HECRAS410HKLMKey);
                Delete(Registry.CurrentUser, target);
            }
        }

        [Fact]
        public void NoValueAnywhereWritesNothing()
        {
            var target = Key(@"JalreLio Tests\5.0.1", "UNTOUCHED");
            Assert.Equal(0, Run(@"JalreLio Tests\none", "SOURCE", "100", @"JalreLio Tests\5.0.1", "UNTOUCHED", "501"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(target));
        }

        [Fact]
        public void ValueThatIsNotAWholeNumberFailsAndWritesNothing()
        {
            var source = Key(@"JalreLio Tests\4.1.0", "NOT A NUMBER");
            var target = Key(@"JalreLio Tests\5.0.1", "NOT WRITTEN");
            try
            {
                Seed(Registry.CurrentUser, source, "12.5");
                Assert.NotEqual(0, Run(@"JalreLio Tests\4.1.0", "NOT A NUMBER", "410", @"JalreLio Tests\5.0.1", "NOT WRITTEN", "501"));
                Assert.Null(Read(target));
            }
            finally
            {
                Delete(Registry.CurrentUser, source, target);
            }
        }
    }
}
