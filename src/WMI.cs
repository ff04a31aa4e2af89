/*
 * Runs a WMI query and hands each result row to a callback, disposing each row in finally even
 * when the callback throws, so callers must copy values out inside the callback.
 */
using System;
using System.Management;

namespace util
{
    class WMI {
        public static void Query(string query, Action<ManagementBaseObject> itemCb)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery(query)))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        itemCb(obj);
                    }
                    finally
                    {
                        obj.Dispose(); // Ensure the object is disposed
                    }
                }
            }
        }
    }
}
