// Stand-in for the maker's engine (namespace Engine.Games.Sports), which isn't available: the game, its
// console loop, profiles, and matches run from the game's data. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Engine.Audio;
using Engine.Common;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;
using Engine.Logic;
using Engine.Logic.API;
using Engine.Physics;
using Engine.Physics.API;
using ESystemState = Engine.Logic.CStateMachine.ESystemState;

namespace Engine.Games.Sports
{
    public interface ICountdownLayer
    {
        bool Paused { get; set; }
        bool GreenLight { get; }
    }

    public interface IGameMode
    {
        bool IsOnlineMatch { get; }
        bool IsOnlineHost { get; }
        void PauseMatch( bool pause );
        void RestartMatch();
        void QuitMatch( bool closingAllLayers );
    }

    public class CBallParams
    {
        internal CBallParams( XElement data )
        {
            ModelName = (string)data.Attribute( "Model" );
            Radius = (float)data.Attribute( "Radius" );
        }

        public string ModelName { get; private set; }

        internal float Radius { get; private set; }
    }

    /// <summary>The sports data: classes, balls, scenery, cameras and game modes.</summary>
    public class CDatabase
    {
        internal CDatabase( XElement root )
        {
            Root = root;
        }

        public static CDatabase Singleton { get; internal set; }

        internal XElement Root { get; private set; }

        internal string this[string attribute] { get { return (string)Root.Attribute( attribute ); } }

        public CBallParams GetBallParams( string ballName )
        {
            XElement ball = Root.Elements( "Ball" ).FirstOrDefault( e => (string)e.Attribute( "Name" ) == ballName );
            return ball != null ? new CBallParams( ball ) : null;
        }
    }

    /// <summary>A signed-in player's options and progress, saved to a file per player.</summary>
    public class CCommonProfileData
    {
        protected CCommonProfileData( string userName )
        {
            UserName = userName;
            MusicVolume = SoundVolume = VoiceVolume = 8;
            CameraZoom = 1;
        }

        internal string UserName { get; private set; }
        internal int MusicVolume { get; set; }
        internal int SoundVolume { get; set; }
        internal int VoiceVolume { get; set; }

        public int CameraZoom { get; set; }

        public bool CameraZoomEnabled { get { return CameraZoom != 0; } }

        private string FilePath { get { return Path.Combine( Engine.Saving.API.CSaveFolder.Path, UserName + ".profile" ); } }

        public void Save()
        {
            using ( BinaryWriter writer = new BinaryWriter( File.Create( FilePath ) ) )
            {
                writer.Write( MusicVolume );
                writer.Write( SoundVolume );
                writer.Write( VoiceVolume );
                writer.Write( CameraZoom );
                SaveData( writer );
            }
        }

        internal void Load()
        {
            if ( File.Exists( FilePath ) )
            {
                using ( BinaryReader reader = new BinaryReader( File.OpenRead( FilePath ) ) )
                {
                    MusicVolume = reader.ReadInt32();
                    SoundVolume = reader.ReadInt32();
                    VoiceVolume = reader.ReadInt32();
                    CameraZoom = reader.ReadInt32();
                    LoadData( reader );
                }
            }
        }

        protected virtual void SaveData( BinaryWriter writer ) { }

        protected virtual void LoadData( BinaryReader reader ) { }
    }

    /// <summary>Loads its spinners from player one's profile on open, writes changes to it, saves on close.</summary>
    public class COptionsMenu : CMenu
    {
        protected COptionsMenu( CLayerParams param ) : base( param ) { }

        protected bool CopyFromProfile { get; private set; }

        protected bool SaveChanges { get; set; }

        protected CCommonProfileData GetProfileData()
        {
            return ControllerManager.GetProfileData<CCommonProfileData>( 0 );
        }

        protected void OnMusicVolumeChanged( CSpinner spinner, int value ) { GetProfileData().MusicVolume = Spin( spinner, value, GetProfileData().MusicVolume ); }

        protected void OnSoundVolumeChanged( CSpinner spinner, int value ) { GetProfileData().SoundVolume = Spin( spinner, value, GetProfileData().SoundVolume ); }

        protected void OnVoiceVolumeChanged( CSpinner spinner, int value ) { GetProfileData().VoiceVolume = Spin( spinner, value, GetProfileData().VoiceVolume ); }

        protected internal override void OnOpen( object param )
        {
            SaveChanges = false;
            CopyFromProfile = true;
            foreach ( KeyValuePair<string, SpinnerCallback> callback in SpinnerCallbacks.ToList() )
            {
                CSpinner spinner = GetWindow( callback.Key ) as CSpinner;
                callback.Value( spinner, spinner.CurrentIndex );
            }
            CopyFromProfile = false;
            base.OnOpen( param );
        }

        protected internal override void OnClose( bool closingAllLayers )
        {
            if ( SaveChanges )
            {
                GetProfileData().Save();
            }
            base.OnClose( closingAllLayers );
        }

        private int Spin( CSpinner spinner, int value, int profileValue )
        {
            if ( CopyFromProfile )
            {
                spinner.CurrentIndex = profileValue;
                return profileValue;
            }
            SaveChanges = true;
            return value;
        }
    }

    /// <summary>A player's score, clock and banners; a banner shown for a time hides after it.</summary>
    public class CPlayerDisplayLayer : CLayer
    {
        private Dictionary<string, int> mTimers = new Dictionary<string, int>();

        protected CPlayerDisplayLayer( CLayerParams param ) : base( param ) { }

        public void SetIntegerLabel( string labelName, int value )
        {
            ChangeLabelText( labelName, new StringBuilder( value.ToString() ) );
        }

        public void ShowWindow( string windowName, bool show, TTime duration )
        {
            HideWindow( windowName, !show );
            mTimers.Remove( windowName );
            if ( show && duration.IsPositive )
            {
                mTimers[windowName] = duration.Milliseconds;
            }
        }

        public void ShowProfilePicture( string windowName, EControllerId controllerId )
        {
            IController controller = Enumerable.Range( 0, ControllerManager.ActiveControllersCount ).Select( ControllerManager.GetActiveController ).FirstOrDefault( c => c.Id == controllerId );
            COutput.Print( Name + "." + windowName + " = picture of " + ( controller != null ? controller.ProfileName : "nobody" ) );
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
            foreach ( string window in mTimers.Keys.ToList() )
            {
                mTimers[window] -= elapsed.Milliseconds;
                if ( mTimers[window] <= 0 )
                {
                    ShowWindow( window, false, new TTime() );
                }
            }
        }
    }

    public class CPlayerParams
    {
        public CSportsGame.EGameModeId GameModeId { get; internal set; }
        public int StageId { get; internal set; }
        public int LocalIndex { get; internal set; }
        public bool PublishScores { get; internal set; }
        public CPropertyParser CustomMatchProperties { get; internal set; }
        public IVoicePlayer VoicePlayer { get; internal set; }
        internal EControllerId ControllerId { get; set; }
        internal string ProfileName { get; set; }
        internal string DisplayName { get; set; }
    }

    public class CMatchParams
    {
        internal CPropertyParser Properties;
        internal int GameModeId;
        internal int MatchIndex;
        internal int MatchCount;
        internal bool SplitScreen;
        internal string Description;
        internal int PeriodLength;

        public CPropertyParser GetCustomProperties() { return Properties; }
    }

    public class CMatchResults
    {
        public struct TEntry
        {
            public string mPlayerName;
            public int mScore;
            public int mPercentage;
            public TTime mClock;
            public TTime mMatchDuration;
        }

        private List<TEntry> mEntries = new List<TEntry>();

        internal CMatchResults( CMatchParams param, bool objectiveAchieved, IEnumerable<CPlayer> players )
        {
            GameModeId = (CSportsGame.EGameModeId)param.GameModeId;
            MatchDescription = param.Description;
            ObjectiveAchieved = objectiveAchieved;
            IsFinalStage = param.MatchIndex == param.MatchCount - 1;
            CurrentStage = param.MatchIndex;
            mEntries = players.Select( p => new TEntry { mPlayerName = p.PlayerParams.ProfileName, mScore = p.MatchScore, mPercentage = p.ScoringPercentage, mClock = p.Clock, mMatchDuration = p.MatchDuration } ).ToList();
        }

        public CSportsGame.EGameModeId GameModeId { get; private set; }
        public string MatchDescription { get; private set; }
        public bool ObjectiveAchieved { get; private set; }
        public bool IsFinalStage { get; private set; }
        public int CurrentStage { get; private set; }
        public int NumEntries { get { return mEntries.Count; } }

        public TEntry GetEntry( int index ) { return mEntries[index]; }

        /// <summary>The entry with the highest score, or -1 when several share it.</summary>
        public int GetWinnerIndexByHighestScore()
        {
            int best = mEntries.Max( e => e.mScore );
            return mEntries.Count( e => e.mScore == best ) == 1 ? mEntries.FindIndex( e => e.mScore == best ) : -1;
        }
    }

    /// <summary>
    /// A local player: plays until its loop says Finished (by default when the period runs out), then
    /// stays Finished until the match ends or restarts.
    /// </summary>
    public class CPlayer : CEntity
    {
        private CStateMachine mStates = new CStateMachine();

        protected CPlayer( CPlayerParams param ) : base( param.LocalIndex + 1 )
        {
            PlayerParams = param;
            Display = LayerManager.GetLayer( param.DisplayName ) as CPlayerDisplayLayer;
            mStates.AddState( new TState( (int)ESystemState.Playing, OnEnterPlayingState, OnLoopPlayingState, OnLeavePlayingState ) );
            mStates.AddState( new TState( (int)ESystemState.Finished, OnEnterFinishedState, OnLoopFinishedState, null ) );
        }

        internal CMatch Match { get; set; }

        protected internal CPlayerParams PlayerParams { get; private set; }
        protected string Name { get { return PlayerParams.ProfileName; } }
        protected bool IsLocal { get { return true; } }
        public bool IsPlaying { get { return mStates.Running && mStates.CurrentStateId == (int)ESystemState.Playing; } }
        internal bool IsFinished { get { return mStates.Running && mStates.CurrentStateId == (int)ESystemState.Finished; } }
        protected EControllerId ControllerId { get { return PlayerParams.ControllerId; } }
        protected CPlayerDisplayLayer Display { get; private set; }
        protected internal TTime Clock { get; set; }
        protected internal TTime MatchDuration { get; set; }
        protected internal int MatchScore { get; set; }
        protected internal int ScoringPercentage { get; set; }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
            mStates.Update( elapsed );
        }

        internal void BeginPlaying() { mStates.Begin( (int)ESystemState.Playing ); }

        internal void Stop() { mStates.End(); }

        protected internal virtual void Restart() { mStates.End(); }

        protected internal virtual void InitCameras() { }

        protected internal virtual void EnableDisplay( bool enable )
        {
            if ( enable )
            {
                LayerManager.OpenLayer( Display, null );
            }
            else
            {
                LayerManager.CloseLayer( Display );
            }
        }

        protected internal virtual void OnPause( bool pause ) { }

        protected internal virtual void OnEnterPlayingState() { }

        protected internal virtual int OnLoopPlayingState( TTime elapsed )
        {
            return (int)( Match.PeriodOver ? ESystemState.Finished : ESystemState.Playing );
        }

        protected internal virtual void OnLeavePlayingState() { }

        protected internal virtual void OnPeriodTimerUpdate( TTime periodTimer ) { }

        protected internal virtual int OnLoopRewindingState( TTime elapsed ) { return (int)ESystemState.Playing; }

        protected internal virtual void OnEnterFinishedState() { }

        protected internal virtual int OnLoopFinishedState( TTime elapsed ) { return (int)ESystemState.Finished; }

        protected internal virtual void StoreMatchResultInProfile( int matchIndex ) { }

        protected internal virtual void SubmitScores() { }
    }

    /// <summary>
    /// A match: waits for the countdown, plays (the simulator and the world step, the period timer counts
    /// down), finishes while balls in the air may still score, then shows the results.
    /// </summary>
    public class CMatch
    {
        private CStateMachine mStates = new CStateMachine();
        private TTime mPeriodTimer;
        private Dictionary<string, IBody> mBodies;

        protected CMatch( CMatchParams param )
        {
            Params = param;
            mPeriodTimer = new TTime( param.PeriodLength );
            mStates.AddState( new TState( (int)ESystemState.Waiting ) );
            mStates.AddState( new TState( (int)ESystemState.Playing, OnEnterPlayingState, OnLoopPlayingState, null ) );
            mStates.AddState( new TState( (int)ESystemState.Finishing, OnEnterFinishingState, OnLoopFinishingState, null ) );
            mStates.AddState( new TState( (int)ESystemState.Results, OnEnterResultsState, null, null ) );
            mStates.Begin( (int)ESystemState.Waiting );

            // Scenery bodies start at the origin with their shape in world space.
            mBodies = Scenery.Elements( "Body" ).ToDictionary( e => (string)e.Attribute( "Name" ), e => (IBody)new CBody( new TVector3(),
                CBody.ParseVector( (string)e.Attribute( "Center" ) ), CBody.ParseVector( (string)e.Attribute( "Size" ) ), 0 ) );
            foreach ( IBody body in mBodies.Values )
            {
                Simulator.AddBody( body );
            }
        }

        internal CMatchParams Params { get; private set; }
        internal List<CPlayer> Players { get; } = new List<CPlayer>();
        internal int State { get { return mStates.CurrentStateId; } }
        internal bool PeriodOver { get { return Params.PeriodLength > 0 && !mPeriodTimer.IsPositive; } }

        protected int GameModeId { get { return Params.GameModeId; } }
        protected int LocalPlayersCount { get { return Players.Count; } }
        protected internal virtual bool ObjectiveAchieved { get { return false; } }

        private XElement Scenery { get { return CDatabase.Singleton.Root.Element( "Scenery" ); } }

        protected internal virtual void Update( TTime elapsed )
        {
            mStates.Update( elapsed );
        }

        internal void Play() { mStates.ChangeState( (int)ESystemState.Playing ); }

        protected internal virtual void OnFinalLoadingStep() { }

        protected internal virtual void OnEnterPlayingState()
        {
            foreach ( CPlayer player in Players )
            {
                player.BeginPlaying();
            }
        }

        protected internal virtual void OnPeriodTimerUpdate( TTime periodTimer )
        {
            foreach ( CPlayer player in Players.Where( p => p.IsPlaying ) )
            {
                player.OnPeriodTimerUpdate( periodTimer );
            }
        }

        protected internal virtual void OnEnterFinishingState() { }

        /// <summary>Stores results where the objective was achieved, submits scores and shows the results.</summary>
        protected internal virtual void OnEnterResultsState()
        {
            bool achieved = ObjectiveAchieved;
            foreach ( CPlayer player in Players )
            {
                if ( achieved && !Params.SplitScreen )
                {
                    player.StoreMatchResultInProfile( Params.MatchIndex );
                }
                player.SubmitScores();
            }
            LayerManager.OpenLayer( CDatabase.Singleton["ResultsLayer"], new CMatchResults( Params, achieved, Players ) );
        }

        protected internal virtual void Restart()
        {
            mPeriodTimer = new TTime( Params.PeriodLength );
            foreach ( CPlayer player in Players )
            {
                player.Restart();
            }
            mStates.ChangeState( (int)ESystemState.Waiting );
        }

        protected CPlayer GetLocalPlayer( int localIndex )
        {
            return localIndex >= 0 && localIndex < Players.Count ? Players[localIndex] : null;
        }

        protected IModel GetSceneryModel( string modelName )
        {
            XElement model = Scenery.Elements( "Model" ).FirstOrDefault( e => (string)e.Attribute( "Name" ) == modelName );
            return model != null ? SceneManager.CreateModel( modelName ) : null;
        }

        protected IBody GetSceneryCollisionModel( string modelName )
        {
            IBody body;
            return mBodies.TryGetValue( modelName, out body ) ? body : null;
        }

        protected bool GetSceneryModelBoneTransform( string boneName, ref Matrix transform )
        {
            return new CModel( Scenery ).GetBoneTransform( boneName, ref transform );
        }

        private int OnLoopPlayingState( TTime elapsed )
        {
            Step( elapsed );
            return (int)( Players.All( p => p.IsFinished ) ? ESystemState.Finishing : ESystemState.Playing );
        }

        private int OnLoopFinishingState( TTime elapsed )
        {
            Step( elapsed );
            return (int)( mStates.CurrentStateLoopTime.Milliseconds > 2000 ? ESystemState.Results : ESystemState.Finishing );
        }

        private void Step( TTime elapsed )
        {
            Simulator.Step( elapsed );
            if ( Params.PeriodLength > 0 && State == (int)ESystemState.Playing )
            {
                mPeriodTimer = new TTime( System.Math.Max( 0, ( mPeriodTimer - elapsed ).Milliseconds ) );
                OnPeriodTimerUpdate( mPeriodTimer );
            }
            World.Update( elapsed );
        }
    }

    /// <summary>
    /// A game-mode layer: names its game mode in data, plays the selected match, pauses, restarts and
    /// quits it.
    /// </summary>
    public class CGameMode : CLayer, IGameMode
    {
        private int mMatchIndex;
        private CMatch mMatch;
        private bool mPaused;
        private bool mCountdownPending;

        protected CGameMode( CLayerParams param ) : base( param ) { }

        private static CDatabase Database { get { return CDatabase.Singleton; } }

        private XElement Mode { get { return Database.Root.Elements( "GameMode" ).First( e => (string)e.Attribute( "Name" ) == (string)Params.Data.Attribute( "GameMode" ) ); } }

        protected virtual IFreeCamera FreeCamera { get { return null; } }

        public virtual int UnlockedMatchCount { get { return MatchCount; } }

        protected bool IsSplitScreen { get; set; }
        protected int MatchCount { get { return Mode.Elements( "Match" ).Count(); } }
        protected int CurrentMatchIndex { get { return mMatchIndex; } }
        protected bool MatchFinished { get { return mMatch != null && mMatch.State == (int)ESystemState.Results; } }
        protected bool MatchObjectiveAchieved { get { return mMatch != null && mMatch.ObjectiveAchieved; } }

        public bool IsOnlineMatch { get { return false; } }
        public bool IsOnlineHost { get { return false; } }

        public virtual void QuitMatch( bool closingAllLayers )
        {
            EndMatch();
            if ( !closingAllLayers )
            {
                LayerManager.CloseLayer( this );
            }
        }

        /// <summary>Loads the selected match and its players; the countdown opens once this layer has the input.</summary>
        protected void StartMatch()
        {
            XElement mode = Mode;
            XElement match = mode.Elements( "Match" ).ElementAt( mMatchIndex );
            CMatchParams matchParams = new CMatchParams
            {
                Properties = new CPropertyParser( match, mode, Database.Root ),
                GameModeId = (int)mode.Attribute( "Id" ),
                MatchIndex = mMatchIndex,
                MatchCount = MatchCount,
                SplitScreen = IsSplitScreen,
                Description = (string)match.Attribute( "Description" ),
                PeriodLength = (int)( (float)match.Attribute( "PeriodLength" ) * 1000 ),
            };
            LayerManager.OpenLayer( Database["LoadingLayer"], matchParams.Description );

            mMatch = CReflectionHelper.Create<CMatch>( Database["MatchClass"], matchParams );
            string[] displays = ( (string)mode.Attribute( "Displays" ) ).Split( ' ' );
            for ( int n = 0; n < (int)mode.Attribute( "Players" ); n++ )
            {
                IController controller = ControllerManager.GetActiveController( n );
                CPlayerParams playerParams = new CPlayerParams
                {
                    GameModeId = (CSportsGame.EGameModeId)matchParams.GameModeId,
                    StageId = (int)match.Attribute( "Stage" ),
                    LocalIndex = n,
                    PublishScores = true,
                    CustomMatchProperties = matchParams.Properties,
                    VoicePlayer = CReflectionHelper.Create<IVoicePlayer>( Database["VoicePlayerClass"] ),
                    ControllerId = controller.Id,
                    ProfileName = controller.ProfileName,
                    DisplayName = displays[n],
                };
                CPlayer player = CReflectionHelper.Create<CPlayer>( Database["PlayerClass"], playerParams );
                player.Match = mMatch;
                mMatch.Players.Add( player );
                World.AddEntity( player );
            }
            mMatch.OnFinalLoadingStep();
            LayerManager.CloseLayer( Database["LoadingLayer"] );

            foreach ( CPlayer player in mMatch.Players )
            {
                player.EnableDisplay( true );
            }
            mPaused = false;
            mCountdownPending = true;
        }

        protected void OnCancelMatchSetup()
        {
            LayerManager.CloseLayer( Database["LoadingLayer"] );
        }

        protected void SelectMatch( int matchIndex )
        {
            mMatchIndex = System.Math.Max( 0, System.Math.Min( matchIndex, MatchCount - 1 ) );
        }

        protected void MoveToNextMatch()
        {
            SelectMatch( mMatchIndex + 1 );
        }

        protected CPlayer GetLocalPlayer( EControllerId controllerId )
        {
            return mMatch == null ? null : mMatch.Players.FirstOrDefault( p => p.PlayerParams.ControllerId == controllerId );
        }

        protected void OnPause( TAction action, EControllerId controllerId )
        {
            if ( mMatch != null && !MatchFinished )
            {
                LayerManager.OpenLayer( Database["PauseLayer"], this );
            }
        }

        public void PauseMatch( bool pause )
        {
            if ( mMatch != null && mPaused != pause )
            {
                mPaused = pause;
                ( (ICountdownLayer)LayerManager.GetLayer( Database["CountdownLayer"] ) ).Paused = pause;
                foreach ( CPlayer player in mMatch.Players )
                {
                    player.OnPause( pause );
                }
            }
        }

        public void RestartMatch()
        {
            if ( mMatch != null )
            {
                LayerManager.CloseLayer( Database["CountdownLayer"] );
                mMatch.Restart();
                mCountdownPending = true;
            }
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );
            if ( mMatch == null || ( mCountdownPending && !LayerManager.IsTopInputLayer( this ) ) )
            {
                return;
            }
            if ( mCountdownPending )
            {
                mCountdownPending = false;
                foreach ( CPlayer player in mMatch.Players )
                {
                    player.InitCameras();
                }
                LayerManager.OpenLayer( Database["CountdownLayer"], null );
            }
            if ( mMatch.State == (int)ESystemState.Waiting && ( (ICountdownLayer)LayerManager.GetLayer( Database["CountdownLayer"] ) ).GreenLight )
            {
                mMatch.Play();
            }
            if ( !mPaused )
            {
                mMatch.Update( elapsed );
            }
            if ( MatchFinished && !LayerManager.GetLayer( Database["ResultsLayer"] ).IsOpen )
            {
                QuitMatch( false );
            }
        }

        protected internal override void OnClose( bool closingAllLayers )
        {
            EndMatch();
            base.OnClose( closingAllLayers );
        }

        private void EndMatch()
        {
            if ( mMatch == null )
            {
                return;
            }
            foreach ( CPlayer player in mMatch.Players )
            {
                player.Stop();
                player.EnableDisplay( false );
            }
            mMatch = null;
            mPaused = false;
            LayerManager.CloseLayer( Database["CountdownLayer"] );
            LayerManager.CloseLayer( Database["ResultsLayer"] );
            CameraManager.DisableAll();
            World.Clear();
            Simulator.Reset();
        }
    }

    public class CBall : CEntity
    {
        private CBody mBody;

        protected CBall( int entityId, CBallParams param, TVector3 position, Quaternion orientation, IModelInstanceContainer container, int instanceIndex )
            : base( entityId )
        {
            mBody = new CBody( position, new TVector3(), new TVector3(), param.Radius );
        }

        public TVector3 Position { get { return mBody.Position; } set { mBody.Position = value; } }

        public TVector3 LinearVelocity { get { return mBody.LinearVelocity; } set { mBody.LinearVelocity = value; } }

        protected float Radius { get { return mBody.Radius; } }

        protected bool InSimulation { get; private set; }

        public bool IsSleeping { get { return InSimulation && !mBody.Awake; } }

        public virtual void AddToSimulation()
        {
            InSimulation = true;
            Simulator.AddBody( mBody );
        }

        public virtual void RemoveFromSimulation()
        {
            InSimulation = false;
            Simulator.RemoveBody( mBody );
            mBody.LinearVelocity = new TVector3();
        }

        /// <summary>Puts the ball back where it was created, at rest.</summary>
        public void Restart()
        {
            mBody.Reset();
        }

        public override void Release()
        {
            RemoveFromSimulation();
            base.Release();
        }
    }

    /// <summary>The game: loads the data, creates the layers, and runs the console (see the README).</summary>
    public class CSportsGame : IDisposable
    {
        public enum EGameModeId
        {
            Classic1vs1 = 1,
            Challenge1vs1 = 2,
            Arcade1vs1 = 3,
            Classic2vs2 = 4,
            Challenge2vs2 = 5,
            Arcade2vs2 = 6,
        }

        private static readonly TTime FrameTime = new TTime( 20 );
        private List<TInput> mInputs = new List<TInput>();

        public CSportsGame( string gameParamsName, string sportsGameParamsName )
        {
            XElement game = LoadContent( gameParamsName );
            XElement sports = LoadContent( sportsGameParamsName );
            World.Clear();
            Simulator.Reset();
            CDatabase.Singleton = new CDatabase( sports );
            Simulator.Data = sports;
            SceneManager.Data = sports;
            CameraManager.Load( sports );
            Engine.Audio.API.SoundPlayer.Voices = ( (string)sports.Attribute( "Voices" ) ).Split( ' ' );
            ControllerManager.ProfileClass = (string)sports.Attribute( "ProfileClass" );
            ControllerManager.Reset();
            Engine.Games.API.ScoreBoardManager.Load( sports );
            LayerManager.Load( game );
            LayerManager.OpenLayer( (string)game.Attribute( "StartLayer" ), null );
        }

        /// <summary>Reads commands from standard input until 'quit' or its end.</summary>
        public void Run()
        {
            string line;
            while ( ( line = Console.In.ReadLine() ) != null && line.Trim() != "quit" )
            {
                string[] words = line.Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
                if ( words.Length > 0 && !words[0].StartsWith( "#" ) && !Execute( words ) )
                {
                    COutput.Print( "unknown command: " + line.Trim() );
                }
            }
        }

        public void Dispose() { }

        private bool Execute( string[] words )
        {
            int number;
            Keys key;
            Buttons button;
            string last = words[words.Length - 1];
            bool hold = words.Length > 1 && words[words.Length - 2] == "hold";
            bool release = words.Length > 1 && words[words.Length - 2] == "release";
            if ( words.Length == 2 && words[0] == "wait" && int.TryParse( last, out number ) && number >= 0 )
            {
                for ( int time = 0; time < number; time += FrameTime.Milliseconds )
                {
                    Frame();
                }
                return true;
            }
            if ( words.Length == 1 && last == "click" )
            {
                Queue( EControllerId.One, TAction.EDescriptor.MouseClicked, 0, 0 );
            }
            else if ( words.Length == ( hold || release ? 2 : 1 ) && char.IsLetter( last[0] ) && Enum.TryParse( last, out key ) )
            {
                Press( EControllerId.One, hold, release, TAction.EDescriptor.Keyboard, TAction.EDescriptor.KeyboardReleased, key, 0 );
            }
            else if ( words[0] == "pad" && words.Length == ( hold || release ? 4 : 3 ) && int.TryParse( words[1], out number ) && number >= 1 && number <= 4
                      && char.IsLetter( last[0] ) && Enum.TryParse( last, out button ) )
            {
                Press( (EControllerId)( number - 1 ), hold, release, TAction.EDescriptor.GamePad, TAction.EDescriptor.GamePadReleased, 0, button );
            }
            else
            {
                return false;
            }
            Frame();
            return true;
        }

        private void Press( EControllerId controller, bool hold, bool release, TAction.EDescriptor pressed, TAction.EDescriptor released, Keys key, Buttons button )
        {
            if ( !release )
            {
                Queue( controller, pressed, key, button );
            }
            if ( !hold )
            {
                Queue( controller, released, key, button );
            }
        }

        private void Queue( EControllerId controller, TAction.EDescriptor descriptor, Keys key, Buttons button )
        {
            mInputs.Add( new TInput { Controller = controller, Descriptor = descriptor, Key = key, Button = button } );
        }

        /// <summary>One frame of 20 ms: the input goes to the layers, then the open layers update.</summary>
        private void Frame()
        {
            foreach ( TInput input in mInputs )
            {
                LayerManager.HandleInput( input );
            }
            mInputs.Clear();
            LayerManager.Update( FrameTime );
        }

        private static XElement LoadContent( string name )
        {
            return XElement.Load( Path.Combine( AppContext.BaseDirectory, "Content", name + ".xml" ) );
        }
    }
}
