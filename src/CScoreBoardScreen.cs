/*
 * High score board screen that sets the scrolling delay, row formats and description label for the
 * base score board layer. The accept, X and Y buttons step to the next or previous board or switch
 * between local and global lists. The base layer's hooks for arrows and titles are answered by
 * showing or hiding named windows.
 */
using System;
using Engine.Gui;
using Engine.Input;
using Engine.Games;

namespace Basket
{
    public class CScoreBoardScreen : CScoreBoardLayer
    {
        #region Construction

        public CScoreBoardScreen( CLayerParams param )
            : base( param )
        {
            // Overwrite base property values
            ScrollingDelay = new Engine.TTime( 70 );
            // Rank is right-aligned in 3 characters, the name left-aligned in 16 and the score
            // right-aligned in 9.
            ScoreDisplayFormat = "{0,3}  {1,-16}  {2,9}";
            // Same layout as the score format, except the third column is not padded.
            TimeDisplayFormat = "{0,3}  {1,-16}  {2}";
            ScoreBoardDescriptionLabel = "Description";
        }

        #endregion

        #region CLayer Overrides

        protected override void OnOpen( object param )
        {
            base.OnOpen( param );
        }

        protected override void OnClose( bool closingAllLayers )
        {
            base.OnClose( closingAllLayers );

            // collect the large text binary after closing the highscore layer
            System.GC.Collect();
        }

        public override void Update( Engine.TTime elapsed )
        {
            base.Update( elapsed );
        }

        #endregion

        #region CScoreBoardLayer Overrides

        protected override void OnAccept( Engine.Input.TAction action, Engine.Input.EControllerId controllerId )
        {
            base.OnAccept( action, controllerId );
            ShowNextScoreBoard(); // Show next score board
        }
        
        protected override void OnXButtonPressed( Engine.Input.TAction action, Engine.Input.EControllerId controllerId )
        {
            base.OnXButtonPressed( action, controllerId );
            ShowPreviousScoreBoard(); // Show previous score board
        }

        protected override void OnYButtonPressed( Engine.Input.TAction action, Engine.Input.EControllerId controllerId )
        {
            base.OnYButtonPressed( action, controllerId );
            ToggleLocalGlobal();
        }

        protected override void ShowUpArrow( bool show )
        {
            HideWindow( "UpArrow", !show );
        }

        protected override void ShowDownArrow( bool show )
        {
            HideWindow( "DownArrow", !show );
        }

        protected override void UpdateTitle( bool showingGlobal )
        {
            HideWindow( "GlobalTitle", !showingGlobal );
            HideWindow( "LocalTitle", showingGlobal );

            HideWindow( "ToggleLocal", !showingGlobal );
            // Each prompt offers the other view: the global board shows the prompt for switching
            // back to local, and the local board the reverse.
            HideWindow( "ToggleGlobal", showingGlobal );
        }

        #endregion
    }
}
