// Stand-in for the maker's engine (namespace Engine.Gui), which isn't available: layers and their windows
// come from the game's data; opening, closing, focus, shown windows, labels and spinners are printed.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Engine.Input;
using Engine.Logic;

namespace Engine.Gui
{
    public delegate void ButtonCallback();
    public delegate void FocusCallback( bool gain );
    public delegate void SpinnerCallback( CSpinner spinner, int value );
    public delegate void DialogCallback();

    /// <summary>A layer's name, whether it captures input, and its data.</summary>
    public class CLayerParams
    {
        internal CLayerParams( XElement data )
        {
            Data = data;
        }

        internal XElement Data { get; private set; }

        internal string Name { get { return (string)Data.Attribute( "Name" ); } }
    }

    public class CWindow
    {
        internal CWindow( CLayer layer, XElement data )
        {
            Layer = layer;
            Name = (string)data.Attribute( "Name" );
            Hidden = (bool?)data.Attribute( "Hidden" ) ?? false;
            TextureWidth = (int?)data.Attribute( "Width" ) ?? 0;
            TextureHeight = (int?)data.Attribute( "Height" ) ?? 0;
        }

        internal CLayer Layer { get; private set; }

        public string Name { get; private set; }

        internal bool Hidden { get; set; }

        public int TextureWidth { get; private set; }

        public int TextureHeight { get; private set; }

        public Rectangle SourceRectangle { get; set; }

        /// <summary>How the window reads in a menu's list, or null where it isn't listed.</summary>
        internal virtual string Item { get { return null; } }
    }

    public class CLabel : CWindow
    {
        private StringBuilder mText = new StringBuilder();

        internal CLabel( CLayer layer, XElement data ) : base( layer, data ) { }

        public StringBuilder Text
        {
            get { return mText; }
            set
            {
                string text = value == null ? "" : value.ToString();
                if ( text != mText.ToString() )
                {
                    COutput.Print( Layer.Name + "." + Name + " = " + text );
                }
                mText = new StringBuilder( text );
            }
        }
    }

    internal class CButton : CWindow
    {
        public CButton( CLayer layer, XElement data ) : base( layer, data )
        {
            Enabled = true;
            Opens = (string)data.Attribute( "Open" );
        }

        public bool Enabled { get; set; }

        /// <summary>The layer that pressing it opens, closing this one, when no callback is registered.</summary>
        public string Opens { get; private set; }

        internal override string Item { get { return "[" + Name + ( Enabled ? "]" : " (disabled)]" ); } }
    }

    public class CSpinner : CWindow
    {
        private int mCurrentIndex;

        internal CSpinner( CLayer layer, XElement data ) : base( layer, data )
        {
            Values = ( (string)data.Attribute( "Values" ) ).Split( ' ' );
        }

        internal string[] Values { get; private set; }

        public int CurrentIndex
        {
            get { return mCurrentIndex; }
            set
            {
                int index = System.Math.Min( System.Math.Max( value, 0 ), Values.Length - 1 );
                if ( index != mCurrentIndex && Layer.IsOpen )
                {
                    COutput.Print( Layer.Name + "." + Name + " = " + Values[index] );
                }
                mCurrentIndex = index;
            }
        }

        internal override string Item { get { return "[" + Name + ": " + Values[mCurrentIndex] + "]"; } }
    }

    public class CLayer
    {
        private List<CWindow> mWindows;
        private List<CActionGroup> mActionGroups = new List<CActionGroup>();

        protected CLayer( CLayerParams param )
        {
            Params = param;
            CaptureInput = (bool?)param.Data.Attribute( "CaptureInput" ) ?? false;
            StateMachine = new CStateMachine();
            mWindows = param.Data.Elements().Where( e => e.Attribute( "Name" ) != null ).Select( CreateWindow ).ToList();
        }

        internal CLayerParams Params { get; private set; }

        internal string Name { get { return Params.Name; } }

        internal bool IsOpen { get; set; }

        internal IEnumerable<CWindow> Windows { get { return mWindows; } }

        protected bool CaptureInput { get; private set; }

        internal bool CapturesInput { get { return CaptureInput; } }

        protected CStateMachine StateMachine { get; private set; }

        protected internal virtual void OnOpen( object param )
        {
            string text = (string)Params.Data.Attribute( "Text" );
            string items = string.Join( " ", mWindows.Where( w => !w.Hidden && w.Item != null ).Select( w => w.Item ) );
            COutput.Print( "open " + Name + ( text != null ? ": " + text : "" ) + ( items.Length > 0 ? ": " + items : "" ) );
        }

        protected internal virtual void OnClose( bool closingAllLayers )
        {
            COutput.Print( "close " + Name );
        }

        public virtual void Update( TTime elapsed )
        {
            StateMachine.Update( elapsed );
        }

        protected void AddInputActionGroup( CActionGroup group )
        {
            mActionGroups.Add( group );
        }

        protected CWindow GetWindow( string windowName )
        {
            return mWindows.FirstOrDefault( w => w.Name == windowName );
        }

        protected void HideWindow( string windowName, bool hide )
        {
            CWindow window = GetWindow( windowName );
            if ( window != null && window.Hidden != hide )
            {
                window.Hidden = hide;
                COutput.Print( ( hide ? "hide " : "show " ) + Name + "." + windowName );
            }
        }

        protected void ChangeLabelText( string labelName, StringBuilder text )
        {
            CLabel label = GetWindow( labelName ) as CLabel;
            if ( label != null )
            {
                label.Text = text;
            }
        }

        protected void CloseThisLayer()
        {
            Engine.Gui.API.LayerManager.CloseLayer( this );
        }

        /// <summary>Closes this layer and opens its parent menu from data, if it names one.</summary>
        internal void BackToParent()
        {
            CloseThisLayer();
            Engine.Gui.API.LayerManager.OpenLayer( (string)Params.Data.Attribute( "Parent" ), null );
        }

        /// <summary>Fires the action groups on matching input from any active controller.</summary>
        internal virtual void HandleInput( TInput input )
        {
            if ( !Engine.Input.API.ControllerManager.IsActive( input.Controller ) )
            {
                return;
            }
            foreach ( TAction action in mActionGroups.SelectMany( g => g.Actions ).Where( a => a.Matches( input ) ).ToList() )
            {
                action.Callback( action, input.Controller );
            }
        }

        private CWindow CreateWindow( XElement data )
        {
            switch ( data.Name.LocalName )
            {
                case "Label": return new CLabel( this, data );
                case "Button": return new CButton( this, data );
                case "Spinner": return new CSpinner( this, data );
                default: return new CWindow( this, data );
            }
        }
    }

    /// <summary>
    /// Buttons and spinners, in data order: Up/Down move the focus, Enter/A presses, Left/Right spin,
    /// Escape/B goes back to the parent menu named in data.
    /// </summary>
    public class CMenu : CLayer
    {
        private Dictionary<string, ButtonCallback> mButtonCallbacks = new Dictionary<string, ButtonCallback>();
        private Dictionary<string, FocusCallback> mFocusCallbacks = new Dictionary<string, FocusCallback>();
        private Dictionary<string, SpinnerCallback> mSpinnerCallbacks = new Dictionary<string, SpinnerCallback>();
        private CWindow mFocus;

        protected CMenu( CLayerParams param ) : base( param ) { }

        internal IEnumerable<KeyValuePair<string, SpinnerCallback>> SpinnerCallbacks { get { return mSpinnerCallbacks; } }

        protected internal override void OnOpen( object param )
        {
            base.OnOpen( param );
            mFocus = null;
            ResetFocus();
        }

        protected void RegisterButtonCallback( string buttonName, ButtonCallback callback ) { Register( mButtonCallbacks, buttonName, callback ); }

        protected void RegisterFocusCallback( string buttonName, FocusCallback callback ) { Register( mFocusCallbacks, buttonName, callback ); }

        protected void RegisterSpinnerCallback( string spinnerName, SpinnerCallback callback ) { Register( mSpinnerCallbacks, spinnerName, callback ); }

        protected void EnableButton( string buttonName, bool enable )
        {
            CButton button = GetWindow( buttonName ) as CButton;
            if ( button != null )
            {
                button.Enabled = enable;
            }
        }

        protected void ClearFocus()
        {
            FocusCallback callback;
            if ( mFocus != null && mFocusCallbacks.TryGetValue( mFocus.Name, out callback ) )
            {
                callback( false );
            }
            mFocus = null;
        }

        protected void ResetFocus()
        {
            MoveFocus( Items.FirstOrDefault() );
        }

        protected virtual void OnCancel( TAction action, EControllerId controllerId )
        {
            BackToParent();
        }

        internal override void HandleInput( TInput input )
        {
            base.HandleInput( input );
            if ( !IsOpen || !Engine.Input.API.ControllerManager.IsActive( input.Controller ) )
            {
                return;
            }
            List<CWindow> items = Items.ToList();
            int index = items.IndexOf( mFocus );
            if ( input.Is( Keys.Up, Buttons.DPadUp ) && index > 0 )
            {
                MoveFocus( items[index - 1] );
            }
            else if ( input.Is( Keys.Down, Buttons.DPadDown ) && index < items.Count - 1 )
            {
                MoveFocus( items[index + 1] );
            }
            else if ( input.Is( Keys.Enter, Buttons.A ) && mFocus is CButton )
            {
                Press( (CButton)mFocus );
            }
            else if ( input.Is( Keys.Escape, Buttons.B ) )
            {
                OnCancel( new TAction( input.Descriptor, input.Key, null ), input.Controller );
            }
            else if ( mFocus is CSpinner && ( input.Is( Keys.Left, Buttons.DPadLeft ) || input.Is( Keys.Right, Buttons.DPadRight ) ) )
            {
                CSpinner spinner = (CSpinner)mFocus;
                spinner.CurrentIndex += input.Is( Keys.Left, Buttons.DPadLeft ) ? -1 : 1;
                SpinnerCallback callback;
                if ( mSpinnerCallbacks.TryGetValue( spinner.Name, out callback ) )
                {
                    callback( spinner, spinner.CurrentIndex );
                }
            }
        }

        private IEnumerable<CWindow> Items { get { return Windows.Where( w => !w.Hidden && w.Item != null ); } }

        private void MoveFocus( CWindow item )
        {
            ClearFocus();
            mFocus = item;
            if ( item != null )
            {
                COutput.Print( "focus " + item.Name );
                FocusCallback callback;
                if ( mFocusCallbacks.TryGetValue( item.Name, out callback ) )
                {
                    callback( true );
                }
            }
        }

        private void Press( CButton button )
        {
            ButtonCallback callback;
            if ( !button.Enabled )
            {
                return;
            }
            if ( mButtonCallbacks.TryGetValue( button.Name, out callback ) )
            {
                callback();
            }
            else if ( button.Opens != null )
            {
                CloseThisLayer();
                Engine.Gui.API.LayerManager.OpenLayer( button.Opens, null );
            }
        }

        private static void Register<T>( Dictionary<string, T> callbacks, string name, T callback ) where T : class
        {
            if ( callback == null )
            {
                callbacks.Remove( name );
            }
            else
            {
                callbacks[name] = callback;
            }
        }
    }

    public class CDialogParams
    {
        public CDialogParams( DialogCallback onAccept, DialogCallback onCancel )
        {
            OnAccept = onAccept;
            OnCancel = onCancel;
        }

        internal DialogCallback OnAccept { get; private set; }
        internal DialogCallback OnCancel { get; private set; }
    }

    /// <summary>Enter/A closes it and runs the accept callback, Escape/B the cancel one.</summary>
    public class CDialog : CLayer
    {
        private CDialogParams mParams;

        protected CDialog( CLayerParams param ) : base( param ) { }

        protected internal override void OnOpen( object param )
        {
            mParams = param as CDialogParams;
            base.OnOpen( param );
        }

        internal override void HandleInput( TInput input )
        {
            bool accept = input.Is( Keys.Enter, Buttons.A );
            if ( Engine.Input.API.ControllerManager.IsActive( input.Controller ) && ( accept || input.Is( Keys.Escape, Buttons.B ) ) )
            {
                CDialogParams dialogParams = mParams;
                CloseThisLayer();
                DialogCallback callback = dialogParams == null ? null : accept ? dialogParams.OnAccept : dialogParams.OnCancel;
                if ( callback != null )
                {
                    callback();
                }
            }
        }
    }
}

namespace Engine.Gui.API
{
    /// <summary>Opens and closes layers; input goes to the topmost open layer that captures it.</summary>
    public static class LayerManager
    {
        private static Dictionary<string, CLayer> mLayers = new Dictionary<string, CLayer>();
        private static List<CLayer> mOpen = new List<CLayer>();

        /// <summary>Creates every layer listed in data, by class name.</summary>
        internal static void Load( XElement data )
        {
            mOpen.Clear();
            mLayers = data.Elements( "Layer" ).ToDictionary( e => (string)e.Attribute( "Name" ),
                e => CReflectionHelper.Create<CLayer>( (string)e.Attribute( "Class" ), new CLayerParams( e ) ) );
        }

        public static void OpenLayer( string layerName, object param )
        {
            OpenLayer( GetLayer( layerName ), param );
        }

        public static void OpenLayer( CLayer layer, object param )
        {
            if ( layer == null || layer.IsOpen )
            {
                return;
            }
            int priority = Priority( layer );
            int index = mOpen.FindLastIndex( l => Priority( l ) <= priority ) + 1;
            mOpen.Insert( index, layer );
            layer.IsOpen = true;
            layer.OnOpen( param );
        }

        public static void CloseLayer( string layerName )
        {
            CloseLayer( GetLayer( layerName ) );
        }

        public static void CloseLayer( CLayer layer )
        {
            Close( layer, false );
        }

        public static CLayer GetLayer( string layerName )
        {
            CLayer layer;
            return mLayers.TryGetValue( layerName ?? "", out layer ) ? layer : null;
        }

        internal static bool IsTopInputLayer( CLayer layer )
        {
            return mOpen.LastOrDefault( l => l.CapturesInput ) == layer;
        }

        internal static void HandleInput( TInput input )
        {
            CLayer top = mOpen.LastOrDefault( l => l.CapturesInput );
            if ( top != null )
            {
                top.HandleInput( input );
            }
        }

        internal static void Update( TTime elapsed )
        {
            foreach ( CLayer layer in mOpen.ToList() )
            {
                Engine.Games.Sports.ICountdownLayer countdown = layer as Engine.Games.Sports.ICountdownLayer;
                if ( layer.IsOpen && ( countdown == null || !countdown.Paused ) )
                {
                    layer.Update( elapsed );
                }
            }
        }

        private static void Close( CLayer layer, bool closingAllLayers )
        {
            if ( layer != null && layer.IsOpen )
            {
                mOpen.Remove( layer );
                layer.IsOpen = false;
                layer.OnClose( closingAllLayers );
            }
        }

        private static int Priority( CLayer layer )
        {
            return (int?)layer.Params.Data.Attribute( "Priority" ) ?? 0;
        }
    }
}
