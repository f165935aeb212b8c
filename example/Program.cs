using System;
using System.Threading;

using VVVV.Hosting;
using VVVV.Nodes;

/// <summary>
/// Runs the Myo node as the vvvv host would, one frame for each line of standard input.
/// </summary>
public static class Program
{
    public static void Main()
    {
        using (Host<MyoNode> host = new Host<MyoNode>())
        {
            string line;
            for (int frame = 1; (line = Console.ReadLine()) != null; frame++)
            {
                host.Evaluate(line);
                // Band events arrive on the hub's own thread.
                Thread.Sleep(100);
                Console.WriteLine("frame " + frame);
                foreach (string output in host.Outputs) Console.WriteLine(output);
            }
        }
    }
}
