using System;
using System.Collections;

namespace ResourcePoolScheduler
{
    static class Program
    {
        /// <summary>
        /// Lists each object of a type: ResourcePoolScheduler.exe URL USERNAME PASSWORD ENTITYTYPE
        /// </summary>
        static void Main(string[] args)
        {
            Collector collector = new Collector();
            collector.CreateServiceRef("ServiceInstance");
            foreach (object entry in (IEnumerable)collector.Collect(args[0], args[1], args[2], args[3]))
                Console.WriteLine(entry);
            collector.Disconnect();
        }
    }
}
