/*
 * Power meter layer whose value moves up and down between 0 and 1 while active. Each frame the
 * oscillation speed rises by SpeedRate per second, and the speed applied is clamped to the range 0
 * to SpeedLimit. Opening the layer activates it and resets Power to 0, rising. Stop freezes the
 * value so a caller can read Power, and each change resizes the empty part of the bar.
 */
using Engine;
using Engine.Gui;
using Microsoft.Xna.Framework;

namespace Basket
{
    public class CPowerMeter : CLayer
    {
        private bool mActive;
        private bool mGrowing;

        public CPowerMeter( CLayerParams param ) : base( param )
        {
            mActive = false;
            mGrowing = true;
            Power = 0;
        }

        public float Power
        {
            get;
            private set;
        }

        public float Speed
        {
            get;
            set;
        }

        public float SpeedRate
        {
            get;
            set;
        }

        public float SpeedLimit
        {
            get;
            set;
        }

        #region CLayer Overrides

        protected override void OnOpen( object param )
        {
            base.OnOpen( param );
            mActive = true;
            Reset();
        }

        protected override void OnClose( bool closingAllLayers )
        {
            base.OnClose( closingAllLayers );
        }

        public override void Update( TTime elapsed )
        {
            base.Update( elapsed );

            if( mActive ){
                float elapsedSeconds = elapsed.FloatSeconds;

                // Speed accumulates without a bound, and neither Reset nor OnOpen sets it back;
                // only the value used below is clamped.
                Speed += SpeedRate * elapsedSeconds;
                float clampedSpeed = CMath.Clamp( Speed, 0, SpeedLimit );

                if( mGrowing ){
                    Power += clampedSpeed * elapsedSeconds;
                    // The meter reverses at the top. With Power 0.9, a clamped speed of 2 and a
                    // 0.1 s frame, it reaches 1.1, is set to 1, and then falls.
                    if( Power > 1.0f ){
                        Power = 1.0f;
                        mGrowing = false;
                    }
                }else{
                    Power -= clampedSpeed * elapsedSeconds;
                    if( Power < 0 ){
                        Power = 0;
                        mGrowing = true;
                    }
                }

                UpdateDisplay();
            }
        }

        #endregion

        #region CPowerMeter Methods

        public void Reset()
        {
            mGrowing = true;
            Power = 0;
            UpdateDisplay();
        }

        public void Stop()
        {
            mActive = false;
        }

        private void UpdateDisplay()
        {
            CWindow emptyBar = GetWindow( "PowerMeterEmpty" );
            if( emptyBar != null ){
                // The empty overlay covers the unfilled fraction, cropped from the top of its
                // texture. A 200 px texture at Power 0.25 shows 150 px of empty bar.
                int barHeight = CMath.Round( emptyBar.TextureHeight * (1.0f - Power) );
                emptyBar.SourceRectangle = new Rectangle( 0, 0, emptyBar.TextureWidth, barHeight );
            }
        }

        #endregion
    }
}
