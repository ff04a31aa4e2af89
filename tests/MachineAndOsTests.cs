using System;
using System.IO;
using System.Security.Principal;
using util.Exceptions;
using Xunit;

namespace util.Tests
{
    // Every test here reads WMI through the repository named by WMI_REPOSITORY, so they share one class
    // and run one at a time.
    public class MachineAndOsTests : IDisposable
    {
        private readonly string repository = Path.GetTempFileName();

        public MachineAndOsTests()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", repository);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            File.Delete(repository);
        }

        private void Repository(params string[] lines) => File.WriteAllLines(repository, lines);

        [Fact]
        public void GetMachineInfoReadsProcessorMemoryAndVideoControllers()
        {
            Repository(
                "[Win32_Processor]", "Name = string Test CPU", "Manufacturer = string Maker",
                "MaxClockSpeed = uint32 3600", "CurrentClockSpeed = uint32 2400", "NumberOfCores = uint32 8",
                "NumberOfEnabledCore = uint32 6", "NumberOfLogicalProcessors = uint32 16", "ThreadCount = uint32 12",
                "LoadPercentage = uint16 7",
                "[Win32_OperatingSystem]", "FreePhysicalMemory = uint64 4194304", "TotalVisibleMemorySize = uint64 16777216",
                "[Win32_VideoController]", "Name = string GPU A", "AdapterCompatibility = string A Inc",
                "Description = string First", "AdapterRAM = uint32 1073741824",
                "[Win32_VideoController]", "Name = string GPU B", "AdapterCompatibility = string B Inc",
                "Description = string Second", "AdapterRAM = uint32 536870912");

            var info = Machine.GetMachineInfo();

            Assert.Equal(new Machine.MachineInfo.CPUInfo
            {
                Name = "Test CPU", Manufacturer = "Maker", MaxClockSpeed = 3600, CurrentClockSpeed = 2400,
                NumberOfCores = 8, NumberOfEnabledCores = 6, NumberOfLogicalProcessors = 16, ThreadCount = 12,
                LoadPercentage = 7,
            }, info.CPU);
            Assert.Equal(new Machine.MachineInfo.MemoryInfo { TotalMemory = 16777216, AvailableMemory = 4194304 }, info.Memory);
            Assert.Equal(new[]
            {
                new Machine.MachineInfo.GPUInfo { Name = "GPU A", AdapterCompatibility = "A Inc", Description = "First", AdapterRAM = 1073741824 },
                new Machine.MachineInfo.GPUInfo { Name = "GPU B", AdapterCompatibility = "B Inc", Description = "Second", AdapterRAM = 536870912 },
            }, info.GPU);
        }

        [Fact]
        public void EmptyResultsThrowAndAreLogged()
        {
            Repository();
            var err = new StringWriter();
            TextWriter old = Console.Error;
            Console.SetError(err);
            try
            {
                Assert.Throws<EmptyResultException>(() => Machine.GetCPUInfo());
                Assert.Throws<EmptyResultException>(() => Machine.GetMemoryInfo());
                Assert.Throws<EmptyResultException>(() => Machine.GetGPUInfo());
                Assert.Throws<EmptyResultException>(() => Machine.GetMachineInfo());
            }
            finally
            {
                Console.SetError(old);
            }
            string log = err.ToString();
            Assert.Contains("Failed to query CPU Info", log);
            Assert.Contains("Failed to query Memory Info", log);
            Assert.Contains("Failed to query GPU Info", log);
        }

        [Fact]
        public void QueryCallsBackPerRowAndPassesTheCallbacksError()
        {
            Repository("[Win32_Service]", "Name = string a", "[Win32_Service]", "Name = string b");
            string names = "";
            WMI.Query("SELECT Name FROM Win32_Service", item => names += (string)item["Name"]);
            Assert.Equal("ab", names);
            Assert.Throws<InvalidOperationException>(() =>
                WMI.Query("SELECT * FROM Win32_Service", item => throw new InvalidOperationException()));
        }

        [Fact]
        public void ActiveUserAndSID()
        {
            Repository("[Win32_ComputerSystem]", @"UserName = string NT AUTHORITY\SYSTEM");
            Assert.Equal(@"NT AUTHORITY\SYSTEM", os.GetActiveUser());
            Assert.Equal("S-1-5-18", os.GetActiveUserSIDString());

            Repository("[Win32_ComputerSystem]", "UserName = string");
            Assert.Equal("Unknown", os.GetActiveUser());
            Assert.Throws<IdentityNotMappedException>(() => os.GetActiveUserSID());
        }

        [Fact]
        public void VersionIsUnsupportedOffWindowsAndBitsFollowThePointerSize()
        {
            Repository("[Win32_OperatingSystem]", "Version = string 10.0.22631");
            Assert.Equal(os.VERSION.unsupported, os.version);
            Assert.Equal("0.0.0", os.version_str);
            Assert.Equal(IntPtr.Size * 8, os.get_bits);
            Assert.Equal(IntPtr.Size == 8, os.is_64bit_process);
        }
    }
}
