// Starts the calibration scene and runs command lines, from the file named by the argument or
// else from standard input.
using System;
using System.IO;

public static class Program
{
    public static void Main(string[] args) {
        var scene = new Scene(Console.Out);
        TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        for (string line = input.ReadLine(); line != null; line = input.ReadLine()) scene.Run(line);
    }
}
