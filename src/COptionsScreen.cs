/*
 * Options screen that adds a camera zoom spinner to the shared options menu and registers spinner
 * callbacks while the screen is open. The zoom callback serves two purposes. While the base menu
 * is copying values from the profile, it sets the spinner to the stored zoom. Otherwise it writes
 * the chosen value into the profile and marks the changes for saving.
 */
using Engine.Gui;
using Engine.Games.Sports;

namespace Basket
{
    public class COptionsScreen : COptionsMenu
    {
        public COptionsScreen( CLayerParams param )
            : base( param )
        {
        }

        #region CLayer Overrides

        protected override void OnOpen( object param )
        {
            RegisterSpinnerCallback( "MusicVolume", OnMusicVolumeChanged );
            RegisterSpinnerCallback( "SoundVolume", OnSoundVolumeChanged );
            RegisterSpinnerCallback( "VoiceVolume", OnVoiceVolumeChanged );
            RegisterSpinnerCallback( "Zoom", OnZoomChanged );

            base.OnOpen( param );
        }

        protected override void OnClose( bool closingAllLayers )
        {
            RegisterSpinnerCallback( "MusicVolume", null );
            RegisterSpinnerCallback( "SoundVolume", null );
            RegisterSpinnerCallback( "VoiceVolume", null );
            // Null removes each callback registered in OnOpen, so none stays attached after the
            // screen closes.
            RegisterSpinnerCallback( "Zoom", null );
            base.OnClose( closingAllLayers );
        }

        #endregion

        #region Spinner Callback Methods

        private void OnZoomChanged( CSpinner spinner, int spinnerValue )
        {
            CCommonProfileData profileData = GetProfileData();
            // Without profile data the spinner is neither filled in nor saved.
            if( profileData != null ){
                if( CopyFromProfile ){
                    spinner.CurrentIndex = profileData.CameraZoom;
                }else{
                    // The spinner value is stored as given, so the stored zoom is whatever value
                    // the spinner passes in.
                    profileData.CameraZoom = spinnerValue;
                    SaveChanges = true;
                }
            }
        }

        #endregion
    }
}
