using System;
using System.IO;
using System.Linq;
using System.Threading;
using Engine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Basket.Tests
{
    /// <summary>
    /// Runs the game's own Program.Main on a thread of its own, typing one console line at a time and
    /// collecting what it prints in between, as a player at the console would see it.
    /// </summary>
    internal sealed class GameSession : IDisposable
    {
        private readonly Input mInput = new Input();
        private readonly StringWriter mOutput = new StringWriter();
        private readonly Thread mThread;
        private int mRead;

        public GameSession( bool fullVersion = false, string saveFolder = null )
        {
            SaveFolder = saveFolder ?? Directory.CreateTempSubdirectory( "basket" ).FullName;
            Environment.SetEnvironmentVariable( "BASKET_SAVE_FOLDER", SaveFolder );
            CPlatform.IsDemoVersion = !fullVersion;
            Console.SetOut( mOutput );
            Console.SetIn( mInput );
            mThread = new Thread( () => typeof( CMainMenu ).Assembly.EntryPoint.Invoke( null, new object[] { new string[0] } ) );
            mThread.Start();
            mInput.Waiting.Wait();
            Start = Take();
        }

        public string SaveFolder { get; private set; }

        /// <summary>What the game printed when it started.</summary>
        public string Start { get; private set; }

        /// <summary>Types the lines and returns what the game printed meanwhile.</summary>
        public string Send( params string[] lines )
        {
            foreach ( string line in lines )
            {
                mInput.Give( line );
            }
            return Take();
        }

        /// <summary>Lets game time pass, in one wait.</summary>
        public string Wait( int milliseconds )
        {
            return Send( "wait " + milliseconds );
        }

        /// <summary>Fails the console's input, as a lost device would.</summary>
        public string Fail()
        {
            mInput.Give( null, new IOException( "input lost" ) );
            mThread.Join();
            return Take();
        }

        public void Dispose()
        {
            if ( mThread.IsAlive )
            {
                mInput.Give( null );
                mThread.Join();
            }
            Console.SetOut( new StreamWriter( Console.OpenStandardOutput() ) { AutoFlush = true } );
            CPlatform.IsDemoVersion = true;
        }

        private string Take()
        {
            string all = mOutput.ToString();
            string text = all.Substring( mRead );
            mRead = all.Length;
            return text;
        }

        private sealed class Input : TextReader
        {
            private readonly SemaphoreSlim mReady = new SemaphoreSlim( 0 );
            private string mLine;
            private Exception mFailure;

            public SemaphoreSlim Waiting { get; } = new SemaphoreSlim( 0 );

            public void Give( string line, Exception failure = null )
            {
                mLine = line;
                mFailure = failure;
                mReady.Release();
                if ( line != null )
                {
                    Waiting.Wait();
                }
            }

            public override string ReadLine()
            {
                Waiting.Release();
                mReady.Wait();
                if ( mFailure != null )
                {
                    throw mFailure;
                }
                return mLine;
            }
        }
    }
}
