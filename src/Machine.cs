/*
 * Reads hardware details through WMI queries and packs them into nested records. GetCPUInfo,
 * GetMemoryInfo and GetGPUInfo each run one query, copy columns out of the returned rows by
 * casting, and throw EmptyResultException when no row arrives. Each getter logs any failure
 * through zerr.err and rethrows it. GetMachineInfo calls all three to build one MachineInfo.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography;

namespace util
{
    class Machine
    {
        public record MachineInfo
        {
            public record CPUInfo
            {
                public string Name;
                public string Manufacturer;
                public uint MaxClockSpeed;
                public uint CurrentClockSpeed;
                public uint NumberOfCores;
                public uint NumberOfEnabledCores;
                public uint NumberOfLogicalProcessors;
                public uint ThreadCount;
                public ushort LoadPercentage;
            }
            public record MemoryInfo
            {
                public ulong TotalMemory;
                public ulong AvailableMemory;
            }
            public record GPUInfo
            {
                public string Name;
                public string AdapterCompatibility;
                public string Description;
                public uint AdapterRAM;
            }
            public CPUInfo CPU;
            public MemoryInfo Memory;
            public List<GPUInfo> GPU;
        }

        public static MachineInfo.MemoryInfo GetMemoryInfo()
        {
            try
            {
                // Stays null unless the callback runs; with several rows each one overwrites the
                // last, so only the final row's values are returned.
                MachineInfo.MemoryInfo result = null;
                WMI.Query($"SELECT * FROM CIM_OperatingSystem", item =>
                {
                    result = new MachineInfo.MemoryInfo
                    {
                        AvailableMemory = (ulong)item["FreePhysicalMemory"],
                        TotalMemory = (ulong)item["TotalVisibleMemorySize"],
                    };
                });
                // An empty WMI result becomes an exception, which the catch below logs and
                // rethrows like any other query failure.
                if (result == null)
                {
                    throw new util.Exceptions.EmptyResultException();
                }
                return result;
            } catch(Exception e)
            {
                zerr.err("Failed to query Memory Info", e);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        public static MachineInfo.CPUInfo GetCPUInfo()
        {
            try
            {
                // As with memory, a machine with several processors yields only the last row.
                MachineInfo.CPUInfo result = null;

                WMI.Query($"SELECT * FROM Win32_Processor", item =>
                {
                    // Each cast must match the WMI column's type exactly. The enabled-cores column
                    // is read by its WMI name, which lacks the field's trailing s, so nameof is
                    // not used for it.
                    result = new MachineInfo.CPUInfo
                    {
                        CurrentClockSpeed = (uint)item[nameof(MachineInfo.CPUInfo.CurrentClockSpeed)],
                        MaxClockSpeed = (uint)item[nameof(MachineInfo.CPUInfo.MaxClockSpeed)],
                        Manufacturer = (string)item[nameof(MachineInfo.CPUInfo.Manufacturer)],
                        Name = (string)item[nameof(MachineInfo.CPUInfo.Name)],
                        ThreadCount = (uint)item[nameof(MachineInfo.CPUInfo.ThreadCount)],
                        NumberOfCores = (uint)item[nameof(MachineInfo.CPUInfo.NumberOfCores)],
                        NumberOfEnabledCores = (uint)item["NumberOfEnabledCore"],
                        NumberOfLogicalProcessors = (uint)item[nameof(MachineInfo.CPUInfo.NumberOfLogicalProcessors)],
                        LoadPercentage = (ushort)item[nameof(MachineInfo.CPUInfo.LoadPercentage)]
                    };
                });
                if (result == null)
                {
                    throw new util.Exceptions.EmptyResultException("Empty result");
                }
                return result;
            }
            catch (Exception e)
            {
                zerr.err("Failed to query CPU Info", e);
                throw;
            }
        }

        public static List<MachineInfo.GPUInfo> GetGPUInfo()
        {
            try
            {
                // Unlike the CPU and memory getters, every video controller row is kept, one
                // GPUInfo per row.
                List<MachineInfo.GPUInfo> result = new List<MachineInfo.GPUInfo>();

                WMI.Query($"SELECT * FROM Win32_VideoController", item =>
                {
                    result.Add(new MachineInfo.GPUInfo
                    {
                        AdapterCompatibility = (string)item[nameof(MachineInfo.GPUInfo.AdapterCompatibility)],
                        AdapterRAM = (uint)item[nameof(MachineInfo.GPUInfo.AdapterRAM)],
                        Description = (string)item[nameof(MachineInfo.GPUInfo.Description)],
                        Name = (string)item[nameof(MachineInfo.GPUInfo.Name)],
                    });
                });
                // A query that matched no controllers throws rather than returning an empty list.
                if (result.Count == 0)
                {
                    throw new util.Exceptions.EmptyResultException("Empty result");
                }
                return result;
            }
            catch (Exception e)
            {
                zerr.err("Failed to query GPU Info", e);
                throw;
            }
        }

        /// <summary>
        /// The queries run in initializer order: CPU, then memory, then GPU. If any of them throws,
        /// the exception propagates and no partial MachineInfo is returned.
        /// </summary>
        public static MachineInfo GetMachineInfo()
        {
            return new MachineInfo
            {
                CPU = GetCPUInfo(),
                Memory = GetMemoryInfo(),
                GPU = GetGPUInfo()
            };
        }
    }
}
