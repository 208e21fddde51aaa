// Stand-in for the maker's engine (namespace Engine.Games), which isn't available: the loading screen, the
// score boards (the global board stands in for the online leaderboard service) and the two-player lobby.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Engine.Games.Sports;
using Engine.Gui;
using Engine.Input;

namespace Engine.Games
{
    public class CLoadingScreen : CLayer
    {
        protected CLoadingScreen( CLayerParams param ) : base( param ) { }
    }

    /// <summary>
    /// One board at a time, per game mode and stage: Up/Down scroll the rows, Enter/A, X and Y reach
    /// the hooks, Escape/B goes back to the parent menu.
    /// </summary>
    public class CScoreBoardLayer : CLayer
    {
        private int mBoard;
        private int mFirstRow;
        private bool mGlobal;

        protected CScoreBoardLayer( CLayerParams param ) : base( param ) { }

        protected TTime ScrollingDelay { get; set; }
        protected string ScoreDisplayFormat { get; set; }
        protected string TimeDisplayFormat { get; set; }
        protected string ScoreBoardDescriptionLabel { get; set; }

        protected internal override void OnOpen( object param )
        {
            base.OnOpen( param );
            mBoard = 0;
            mFirstRow = 0;
            mGlobal = false;
            Refresh();
        }

        protected virtual void OnAccept( TAction action, EControllerId controllerId ) { }
        protected virtual void OnXButtonPressed( TAction action, EControllerId controllerId ) { }
        protected virtual void OnYButtonPressed( TAction action, EControllerId controllerId ) { }
        protected virtual void ShowUpArrow( bool show ) { }
        protected virtual void ShowDownArrow( bool show ) { }
        protected virtual void UpdateTitle( bool showingGlobal ) { }

        protected void ShowNextScoreBoard() { ShowBoard( mBoard + 1 ); }

        protected void ShowPreviousScoreBoard() { ShowBoard( mBoard - 1 ); }

        protected void ToggleLocalGlobal()
        {
            mGlobal = !mGlobal;
            ShowBoard( mBoard );
        }

        internal override void HandleInput( TInput input )
        {
            TAction action = new TAction( input.Descriptor, input.Key, null );
            int rows = RowLabels.Count();
            int count = Boards[mBoard].Rows( mGlobal ).Count;
            if ( !Engine.Input.API.ControllerManager.IsActive( input.Controller ) )
            {
                return;
            }
            if ( input.Is( Keys.Enter, Buttons.A ) ) { OnAccept( action, input.Controller ); }
            else if ( input.Is( Keys.X, Buttons.X ) ) { OnXButtonPressed( action, input.Controller ); }
            else if ( input.Is( Keys.Y, Buttons.Y ) ) { OnYButtonPressed( action, input.Controller ); }
            else if ( input.Is( Keys.Up, Buttons.DPadUp ) && mFirstRow > 0 ) { mFirstRow--; Refresh(); }
            else if ( input.Is( Keys.Down, Buttons.DPadDown ) && mFirstRow + rows < count ) { mFirstRow++; Refresh(); }
            else if ( input.Is( Keys.Escape, Buttons.B ) ) { BackToParent(); }
        }

        private IEnumerable<CLabel> RowLabels { get { return Windows.OfType<CLabel>().Where( l => l.Name.StartsWith( "Row" ) ); } }

        private List<Engine.Games.API.CScoreBoard> Boards { get { return Engine.Games.API.ScoreBoardManager.Boards; } }

        private void ShowBoard( int board )
        {
            mBoard = ( board + Boards.Count ) % Boards.Count;
            mFirstRow = 0;
            Refresh();
        }

        private void Refresh()
        {
            Engine.Games.API.CScoreBoard board = Boards[mBoard];
            List<KeyValuePair<string, int>> rows = board.Rows( mGlobal );
            ChangeLabelText( ScoreBoardDescriptionLabel, new StringBuilder( board.Description ) );
            int n = mFirstRow;
            foreach ( CLabel label in RowLabels )
            {
                label.Text = new StringBuilder( n < rows.Count ? string.Format( ScoreDisplayFormat, n + 1, rows[n].Key, rows[n].Value ) : "" );
                n++;
            }
            ShowUpArrow( mFirstRow > 0 );
            ShowDownArrow( n < rows.Count );
            UpdateTitle( mGlobal );
        }
    }

    /// <summary>
    /// Player one's name shows at once; another controller's A joins it as player two, its B leaves.
    /// Player one's Enter/A with two players opens the game-mode layer, Escape/B goes back.
    /// </summary>
    public class CTwoPlayerLobby : CLayer
    {
        protected CTwoPlayerLobby( CLayerParams param ) : base( param ) { }

        protected string CameraName { get; set; }
        protected TVector3 CameraPosition { get; set; }
        protected Matrix LeftAvatarTransform { get; set; }
        protected Matrix RightAvatarTransform { get; set; }

        protected internal override void OnOpen( object param )
        {
            base.OnOpen( param );
            Engine.Graphics.API.CameraManager.EnableCamera( CameraName, true );
            UpdatePlayerName( Engine.Input.API.ControllerManager.GetActiveController( 0 ), true );
            UpdatePlayerName( Engine.Input.API.ControllerManager.GetActiveController( 1 ), false );
            ShowButtons( Engine.Input.API.ControllerManager.ActiveControllersCount > 1 );
        }

        protected internal override void OnClose( bool closingAllLayers )
        {
            Engine.Graphics.API.CameraManager.EnableCamera( CameraName, false );
            base.OnClose( closingAllLayers );
        }

        protected virtual void ShowButtons( bool player2Joined ) { }
        protected virtual void OpenGameModeLayer() { }
        protected virtual void OpenParentMenu() { }
        protected virtual void UpdatePlayerName( IController controller, bool leftSide ) { }

        internal override void HandleInput( TInput input )
        {
            IController player2 = Engine.Input.API.ControllerManager.GetActiveController( 1 );
            if ( input.Controller == EControllerId.One )
            {
                if ( input.Is( Keys.Enter, Buttons.A ) && player2 != null )
                {
                    CloseThisLayer();
                    OpenGameModeLayer();
                }
                else if ( input.Is( Keys.Escape, Buttons.B ) )
                {
                    CloseThisLayer();
                    OpenParentMenu();
                }
            }
            else if ( input.Is( Keys.None, Buttons.A ) && player2 == null )
            {
                Engine.Input.API.ControllerManager.EnableController( input.Controller, true );
                UpdatePlayerName( Engine.Input.API.ControllerManager.GetActiveController( 1 ), false );
                ShowButtons( true );
            }
            else if ( input.Is( Keys.None, Buttons.B ) && player2 != null && player2.Id == input.Controller )
            {
                Engine.Input.API.ControllerManager.EnableController( input.Controller, false );
                UpdatePlayerName( null, false );
                ShowButtons( false );
            }
        }
    }
}

namespace Engine.Games.API
{
    /// <summary>A game mode and stage's local and global boards, best first.</summary>
    internal class CScoreBoard
    {
        public string Description;
        public int GameModeId;
        public int StageId;
        public List<KeyValuePair<string, int>> Local = new List<KeyValuePair<string, int>>();
        public List<KeyValuePair<string, int>> Global = new List<KeyValuePair<string, int>>();

        public List<KeyValuePair<string, int>> Rows( bool global ) { return global ? Global : Local; }
    }

    /// <summary>The boards of every game mode and stage, kept in a file in the save folder.</summary>
    public static class ScoreBoardManager
    {
        internal static List<CScoreBoard> Boards { get; private set; } = new List<CScoreBoard>();

        private static string FilePath { get { return Path.Combine( Engine.Saving.API.CSaveFolder.Path, "scoreboards.txt" ); } }

        public static void InsertGlobalScore( CSportsGame.EGameModeId gameModeId, int stageId, string playerName, int score )
        {
            Insert( true, (int)gameModeId, stageId, playerName, score );
            Save();
        }

        public static void InsertLocalScore( CSportsGame.EGameModeId gameModeId, int stageId, string playerName, int score )
        {
            Insert( false, (int)gameModeId, stageId, playerName, score );
            Save();
        }

        /// <summary>One board per game mode and stage in the data, filled from the file.</summary>
        internal static void Load( XElement sportsGameParams )
        {
            Boards = new List<CScoreBoard>();
            foreach ( XElement mode in sportsGameParams.Elements( "GameMode" ) )
            {
                List<int> stages = mode.Elements( "Match" ).Select( m => (int)m.Attribute( "Stage" ) ).Distinct().ToList();
                foreach ( int stage in stages )
                {
                    string description = (string)mode.Attribute( "Description" ) + ( stages.Count > 1 ? ", stage " + ( stage + 1 ) : "" );
                    Boards.Add( new CScoreBoard { Description = description, GameModeId = (int)mode.Attribute( "Id" ), StageId = stage } );
                }
            }
            if ( File.Exists( FilePath ) )
            {
                foreach ( string[] row in File.ReadAllLines( FilePath ).Select( l => l.Split( '\t' ) ).Where( r => r.Length == 5 ) )
                {
                    Insert( row[0] == "global", int.Parse( row[1] ), int.Parse( row[2] ), row[3], int.Parse( row[4] ) );
                }
            }
        }

        private static void Insert( bool global, int gameModeId, int stageId, string playerName, int score )
        {
            CScoreBoard board = Boards.FirstOrDefault( b => b.GameModeId == gameModeId && b.StageId == stageId );
            if ( board != null )
            {
                List<KeyValuePair<string, int>> rows = board.Rows( global );
                int index = rows.FindIndex( r => r.Value < score );
                rows.Insert( index < 0 ? rows.Count : index, new KeyValuePair<string, int>( playerName, score ) );
            }
        }

        private static void Save()
        {
            File.WriteAllLines( FilePath, Boards.SelectMany( b => new[] { false, true }.SelectMany( g => b.Rows( g ).Select( r =>
                string.Join( "\t", g ? "global" : "local", b.GameModeId, b.StageId, r.Key, r.Value ) ) ) ) );
        }
    }
}

namespace Engine.Saving.API
{
    /// <summary>Where profiles and boards are saved: beside the program, unless BASKET_SAVE_FOLDER names a folder.</summary>
    internal static class CSaveFolder
    {
        public static string Path
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable( "BASKET_SAVE_FOLDER" );
                folder = string.IsNullOrEmpty( folder ) ? AppContext.BaseDirectory : folder;
                Directory.CreateDirectory( folder );
                return folder;
            }
        }
    }
}
