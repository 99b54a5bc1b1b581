// Short examples of the libraries; the first argument picks one.
using System;
using System.Threading.Tasks;

namespace Examples
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // With no arguments the switch sees null, which matches no case and prints usage.
            switch (args.Length > 0 ? args[0] : null)
            {
                // The guard means repository and waveform need a second argument; without one they
                // fall through to usage.
                case "repository" when args.Length > 1:
                    await RepositoryExample.Run(args[1]);
                    return 0;
                case "waveform" when args.Length > 1:
                    WaveformExample.Run(args[1]);
                    return 0;
                case "device":
                    DeviceExample.Run();
                    return 0;
                case "flexlm":
                    FlexLMExample.Run();
                    return 0;
                case "ipc":
                    await IpcExample.Run();
                    return 0;
                default:
                    // Exit code 2 marks bad usage; each example returns 0 once its Run finishes
                    // without throwing.
                    Console.Error.WriteLine("usage: Examples repository <baseUrl> | waveform <file.h5> | device | flexlm | ipc");
                    return 2;
            }
        }
    }
}
