/*
 * Reports total installed and currently free physical memory in megabytes by querying WMI through
 * System.Management. getRam sums the Capacity of every memory module and caches the total in a
 * static field. getFreeRam queries afresh on each call. Both return 0 when the query or parsing
 * fails.
 */
namespace itask
{
    class SystemInfo
    {

        /// <summary>
        /// Cached total in megabytes; 0 means not yet measured or the last attempt failed, so the
        /// next getRam call queries again.
        /// </summary>
        private static int RAM = 0;

        public static int getRam() {
            
            // This guard makes the WMI query run only until a positive total has been stored.
            if (RAM < 1)
            {
                try
                {
                    System.Management.ManagementObjectSearcher moSearcher = new System.Management.ManagementObjectSearcher();
                    moSearcher.Query = new System.Management.SelectQuery("Win32_PhysicalMemory ", "", new string[] { "Capacity" });
                    System.Management.ManagementObjectCollection moCollection = moSearcher.Get();

                    System.Management.ManagementObjectCollection.ManagementObjectEnumerator em = moCollection.GetEnumerator();
                    long capacity = 0;
                    while (em.MoveNext())
                    {
                        System.Management.ManagementBaseObject baseObject = em.Current;
                        if (baseObject.Properties["Capacity"].Value != null)
                        {
                            try
                            {

                                // Capacity is given in bytes per module and is summed over all
                                // modules.
                                capacity += long.Parse(baseObject.Properties["Capacity"].Value.ToString());
                            }
                            catch
                            {
                                // A value that does not parse aborts the whole sum and returns 0
                                // without caching it.
                                return 0;
                            }
                        }
                    }
                    // Converts bytes to megabytes: two 8 GiB modules give 17179869184 bytes, and
                    // 17179869184 / 1024 / 1024 = 16384.
                    RAM = (int)(capacity / 1024 / 1024);
                }
                catch
                {
                }
            }
            return RAM;
        }

        public static int getFreeRam() {
            int ram = 0;
            try
            {
                // Searcher, collection and enumerator are disposed at the end of each call.
                using (System.Management.ManagementObjectSearcher moSearcher = new System.Management.ManagementObjectSearcher())
                {
                    // AvailableMBytes is already in megabytes, so no division follows; the value
                    // is not cached because it changes over time.
                    moSearcher.Query = new System.Management.SelectQuery("Win32_PerfFormattedData_PerfOS_Memory", "",  new string[] { "AvailableMBytes" });
                    using (System.Management.ManagementObjectCollection moCollection = moSearcher.Get())
                    using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator e = moCollection.GetEnumerator())
                    {
                        long capacity = 0;
                        while (e.MoveNext())
                        {
                            System.Management.ManagementBaseObject baseObject = e.Current;
                            if (baseObject.Properties["AvailableMBytes"].Value != null)
                            {
                                try
                                {
                                    capacity += long.Parse(baseObject.Properties["AvailableMBytes"].Value.ToString());
                                }
                                catch
                                {
                                    // As in getRam, a single unparsable value makes the whole
                                    // result 0.
                                    return 0;
                                }
                            }
                        }
                        ram = (int)capacity;
                    }
                }
            }
            catch {
            }
            return ram;
        }
    }
}
