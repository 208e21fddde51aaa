/*
 * Starts the game from its two parameter sets. Outside a debugger, any exception escaping the game
 * loop is caught and shown by a separate crash-screen game instead of ending the process.
 */
using System;
using Engine;
using Engine.Games;
using Engine.Games.Sports;
using Engine.Input;
using Microsoft.Xna.Framework;

namespace Basket
{
    internal static class Program
    {
        //---------------------------------------------------------------------
        private static void Main(string[] args)
        {
            // Required for correct serialization and instantiation
            CReflectionHelper.AddCurrentAssembly();

            // With a debugger attached, exceptions are left uncaught so the debugger stops where
            // they are thrown.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                using (CSportsGame game = new CSportsGame("GameParams", "SportsGameParams"))
                {
                    game.Run();
                }
            }
            else
            {
                try
                {
                    using (CSportsGame game = new CSportsGame("GameParams", "SportsGameParams"))
                    {
                        game.Run();
                    }
                }
                catch (Exception exception)
                {
                    // Physics state is reset before the crash screen runs its own game loop.
                    Engine.Physics.API.Simulator.Reset();

                    IController controller = Engine.Input.API.ControllerManager.GetActiveController(0);
                    // The crash screen takes input from the first active controller, falling back
                    // to player one.
                    PlayerIndex playerIndex = (controller != null) ? controller.PlayerIndex : PlayerIndex.One;

                    using (CExceptionHandler crashGame =
                        new CExceptionHandler(exception, playerIndex, "fonts\\Debug"))
                    {
                        crashGame.Run();
                    }
                }
            }
        }
    } // class Program
} // namespace Basket
