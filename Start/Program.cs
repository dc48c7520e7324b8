using System;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The start: registers the assets and the scene list, then hands the command line to the
    /// stand-in player, which boots the game at the first scene and runs it until Application.Quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Assets.Register();
            Scenes.Register();
            Player.Boot(args, Scenes.List[0], typeof(FIX.Zendano.DataManager).Assembly);
            return Player.Run(Console.In);
        }
    }
}
