using System;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The start: hands the command line and the scene list to the stand-in player, which boots the
    /// game and runs it until Application.Quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Player.Boot(args, "Main", typeof(FIX.Zendano.DataManager).Assembly);
            return Player.Run(Console.In);
        }
    }
}
