// Stand-in for the maker's engine (namespace Engine.Input), which isn't available: the keyboard and mouse
// are player one's controller, gamepad N is player N's; each active controller has a signed-in profile.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Engine.Games.Sports;

namespace Engine.Input
{
    public delegate void ActionCallback( TAction action, EControllerId controllerId );

    public enum EControllerId
    {
        One,
        Two,
        Three,
        Four,
    }

    public interface IController
    {
        EControllerId Id { get; }
        PlayerIndex PlayerIndex { get; }
        bool CanPurchase { get; }
        string ProfileName { get; }
    }

    /// <summary>One key, button or click, pressed or released, from one controller.</summary>
    internal struct TInput
    {
        public EControllerId Controller;
        public TAction.EDescriptor Descriptor;
        public Keys Key;
        public Buttons Button;

        public bool Is( Keys key, Buttons button )
        {
            return ( Descriptor == TAction.EDescriptor.Keyboard && Key == key ) || ( Descriptor == TAction.EDescriptor.GamePad && Button == button );
        }
    }

    public struct TAction
    {
        public enum EDescriptor
        {
            Keyboard,
            KeyboardReleased,
            MouseClicked,
            GamePad,
            GamePadReleased,
        }

        public enum EMouseButton
        {
            Left,
        }

        internal EDescriptor Descriptor;
        internal Keys Key;
        internal Buttons Button;
        internal ActionCallback Callback;

        public TAction( EDescriptor descriptor, Keys key, ActionCallback callback ) : this( descriptor, key, 0, callback ) { }

        public TAction( EDescriptor descriptor, Buttons button, ActionCallback callback ) : this( descriptor, 0, button, callback ) { }

        public TAction( EDescriptor descriptor, EMouseButton mouseButton, ActionCallback callback ) : this( descriptor, 0, 0, callback ) { }

        private TAction( EDescriptor descriptor, Keys key, Buttons button, ActionCallback callback )
        {
            Descriptor = descriptor;
            Key = key;
            Button = button;
            Callback = callback;
        }

        internal bool Matches( TInput input )
        {
            return Descriptor == input.Descriptor && Key == input.Key && Button == input.Button;
        }
    }

    public class CActionGroup
    {
        internal List<TAction> Actions = new List<TAction>();

        public void AddAction( TAction action )
        {
            Actions.Add( action );
        }
    }

    internal class CController : IController
    {
        public EControllerId Id { get; set; }
        public PlayerIndex PlayerIndex { get { return (PlayerIndex)Id; } }
        public bool CanPurchase { get { return true; } }
        public string ProfileName { get { return Profile.UserName; } }
        public CCommonProfileData Profile { get; set; }
    }
}

namespace Engine.Input.API
{
    public static class ControllerManager
    {
        private static List<CController> mActive = new List<CController>();

        /// <summary>The profile class named in data.</summary>
        internal static string ProfileClass { get; set; }

        public static int ActiveControllersCount { get { return mActive.Count; } }

        public static IController GetActiveController( int index )
        {
            return index >= 0 && index < mActive.Count ? mActive[index] : null;
        }

        /// <summary>Enabling signs the controller's player in and loads the profile.</summary>
        public static void EnableController( EControllerId controllerId, bool enable )
        {
            CController controller = mActive.FirstOrDefault( c => c.Id == controllerId );
            if ( enable && controller == null )
            {
                controller = new CController { Id = controllerId };
                controller.Profile = CReflectionHelper.Create<CCommonProfileData>( ProfileClass, "Player" + ( (int)controllerId + 1 ) );
                controller.Profile.Load();
                mActive.Add( controller );
            }
            else if ( !enable && controller != null )
            {
                mActive.Remove( controller );
            }
        }

        public static T GetProfileData<T>( EControllerId controllerId ) where T : class
        {
            CController controller = mActive.FirstOrDefault( c => c.Id == controllerId );
            return controller != null ? controller.Profile as T : null;
        }

        internal static bool IsActive( EControllerId controllerId )
        {
            return mActive.Any( c => c.Id == controllerId );
        }

        internal static void Reset()
        {
            mActive.Clear();
            EnableController( EControllerId.One, true );
        }
    }
}
