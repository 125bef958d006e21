using System;
using UnityEngine;

/// <summary>
/// Does Unity's part: loads the gameplay scene and turns the commands read from standard input
/// into frames, touches and key presses. An optional first argument seeds Random.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            UnityEngine.Random.InitState(int.Parse(args[0]));
        }

        Scenes.Register();
        Engine.LoadScene("gameplay");

        string line;
        while ((line = Console.ReadLine()) != null && Commands.Run(line))
        {
        }
    }
}
