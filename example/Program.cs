// The host's part on the command line:
//   ALGO FLOW [--region N=FILE]... [--set NAME=VALUE]... [--socket FILE] [--empty]
//   ALGO put CMD
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Algo24C;
using AlgoHost;
using AlgoI2C;
using AlgoI2CPhy;
using DataIO.Viper.DriverInterface.Driver;

namespace Example
{
   public static class Program
   {
      public static int Main(string[] args)
      {
         // Picks the algorithm class by matching args[0] against the type names in the assembly
         // holding I2C24CAlgo, accepting only BasicI2CAlgo subclasses; fewer than two arguments or
         // no match prints the usage text and exits with 2.
         Type algoType = args.Length < 2 ? null : typeof(I2C24CAlgo).Assembly.GetTypes()
            .FirstOrDefault(type => type.Name == args[0] && typeof(BasicI2CAlgo).IsAssignableFrom(type));
         if (algoType == null)
         {
            Console.WriteLine("usage: ALGO FLOW [--region N=FILE]... [--set NAME=VALUE]... [--socket FILE] [--empty]");
            Console.WriteLine("       ALGO put CMD");
            Console.WriteLine("ALGO: I2C24CAlgo, AT24CSAlgo, M24CDAlgo, AlgoM24xxxEF; FLOW: " + string.Join(", ", Enum.GetNames(typeof(ExecutionFlowType))));
            return 2;
         }
         var algo = (BasicI2CAlgo)Activator.CreateInstance(algoType);
         // The put form skips flow parsing; without a third argument an empty string is passed to
         // Put.
         if (args[1] == "put")
         {
            Console.WriteLine(algo.Put(args.Length > 2 ? args[2] : ""));
            return 0;
         }

         // Enum.Parse throws on an unknown name, so a bad FLOW ends in an exception rather than
         // the usage text.
         var flow = (ExecutionFlowType)Enum.Parse(typeof(ExecutionFlowType), args[1]);
         // For Reading and BceProgram the region files are outputs, so they are not read before
         // the run.
         bool reads = flow == ExecutionFlowType.Reading || flow == ExecutionFlowType.BceProgram;
         var files = new Dictionary<int, string>();
         var settings = new Dictionary<string, string>();
         string socket = null;
         bool empty = false;
         for (int i = 2; i < args.Length; i++)
         {
            switch (args[i])
            {
               // Splitting with a count of 2 keeps any further '=' in the file name or value; a
               // repeated region number or setting name overwrites the earlier one.
               case "--region": var region = args[++i].Split(new[] { '=' }, 2); files[int.Parse(region[0])] = region[1]; break;
               case "--set": var setting = args[++i].Split(new[] { '=' }, 2); settings[setting[0]] = setting[1]; break;
               case "--socket": socket = args[++i]; break;
               case "--empty": empty = true; break;
               default: Console.WriteLine("unknown option " + args[i]); return 2;
            }
         }

         // A socket path whose file does not exist yet starts a new chip, which is saved there
         // after the run unless --empty is given.
         SocketChip chip = socket != null && File.Exists(socket) ? SocketChip.Load(socket) : new SocketChip();
         chip.Empty = empty;
         // For reading flows each region maps to null, so File.ReadAllBytes is never called on a
         // file that may not exist yet.
         var regions = files.ToDictionary(file => file.Key, file => reads ? null : File.ReadAllBytes(file.Value));

         SocketRunResult result = SocketHost.Run(algo, chip, flow, regions, settings);

         if (socket != null && !empty)
            chip.Save(socket);
         foreach (KeyValuePair<int, byte[]> read in result.RegionData)
         {
            // Each returned region key is looked up in files, so a key not given with --region
            // makes the indexer throw KeyNotFoundException.
            File.WriteAllBytes(files[read.Key], read.Value);
            Console.WriteLine("region {0}: {1} bytes written to {2}", read.Key, read.Value.Length, files[read.Key]);
         }
         Console.WriteLine(result.Pass ? "PASS" : "FAIL: " + result.Message);
         if (result.DeviceInfo != null)
            Console.WriteLine("device info: " + result.DeviceInfo);
         foreach (var property in algoType.GetProperties().Where(property => property.IsDefined(typeof(ConfigurableAttribute), true)))
         {
            object value = property.GetValue(algo);
            // Byte values print as two hex digits, so 80 shows as 0x50; other values use their
            // ToString.
            Console.WriteLine("  {0} = {1}", property.Name, value is byte b ? "0x" + b.ToString("X2") : value);
         }
         // Exit codes: 0 pass, 1 fail, 2 usage error or unknown option.
         return result.Pass ? 0 : 1;
      }
   }
}
