/*
 * Runs one player's turn in a basketball shooting match. A sub-state machine takes each shot
 * through aiming, an optional power-meter shot, ball flight and a zoom that follows the ball. It
 * then fetches the next ball from the current rack, moves the camera to the next rack, or ends the
 * round. The base player's playing-state loop runs the clock: it counts down in arcade modes and
 * follows the period timer in the other modes. That loop also scores balls queued in mBallsToCheck
 * once they report being inside the basket, and it finishes the match on time-up, round completion
 * or a reached challenge target. Input arrives through ShootBall, OnBeginShot and OnEndShot, and
 * racks must be added with AddRack before play so rack indices are valid.
 */
using System;
using Engine;
using Engine.Games;
using Engine.Games.Sports;
using Engine.Logic;

namespace Basket
{
    public class CBasketPlayer : CPlayer
    {
        /// <summary>
        /// Sub-entity id passed to the camera when it is registered as a child of this player.
        /// </summary>
        private enum ESubEntityId
        {
            Camera = 0,
        }

        /// <summary>
        /// Shot-cycle phases. Aiming is entered on play start and after every shot, and Moving only
        /// between racks outside arcade modes. RoundCompleted is a terminal state with no callbacks
        /// that OnLoopPlayingState watches for.
        /// </summary>
        private enum ESubState
        {
            Aiming,
            Shooting,
            BallFlying,
            Zooming,
            Moving,
            RoundCompleted,
        }

        private CPlayerCamera mCamera = null;
        /// <summary>
        /// Racks in play order. mCurrentRack indexes this list and only grows through
        /// UpdateMovement until Restart sets it back to zero.
        /// </summary>
        private CArray<CRack> mRacks = new CArray<CRack>();
        private int mCurrentRack = 0;
        /// <summary>
        /// Time the camera takes to move between racks, compared against the Moving state's loop
        /// time in UpdateMovement.
        /// </summary>
        private TTime mMoveDuration = new TTime(2000);
        /// <summary>
        /// Ball currently held in front of the camera. It is cleared on every Aiming entry so that
        /// a fresh ball is fetched from the rack.
        /// </summary>
        private CBasketBall mBall = null;
        /// <summary>
        /// Balls already shot and still awaiting a basket check. An entry leaves only when it
        /// scores, or all entries leave at once on Release or Restart.
        /// </summary>
        private CArray<CBasketBall> mBallsToCheck = new CArray<CBasketBall>();
        /// <summary>
        /// Shot-cycle machine, begun when the playing state starts and ended when it stops or the
        /// player restarts.
        /// </summary>
        private CStateMachine mSubStateMachine;
        /// <summary>
        /// Per-shot error derived from power in OnEndShot: Y in -1..1 scales the speed and X skews
        /// the yaw. Both stay zero when a shot skips the power meter.
        /// </summary>
        private TVector2 mShotDeviation;
        private int mShotsTaken;
        private int mShotsScored;
        /// <summary>
        /// Challenge-only goal read once from the match properties; TargetScoreReached compares
        /// MatchScore with it.
        /// </summary>
        private int mTargetScore;
        private TTime mExtraTime;
        private bool mExtraTimeAllowed;
        /// <summary>
        /// Points earned in arcade since the last extra-time bonus, compared with
        /// mExtraScoreThreshold.
        /// </summary>
        private int mExtraScoreCounter;
        private int mExtraScoreThreshold;
        private CPowerMeter mPowerMeter;
        private System.Random mRandom;
        /// <summary>
        /// True in the three two-player modes, which share the screen. It picks the per-side power
        /// meter layer, shows the profile picture and pans voices.
        /// </summary>
        private bool mSplitScreen;

        //---------------------------------------------------------------------
        public CBasketPlayer(CPlayerParams param)
            : base(param)
        {
            mTargetScore = param.CustomMatchProperties.GetIntProperty("TargetScore");
            // The property is in seconds, so TTime is built from the value times 1000, matching
            // the other millisecond values in this class.
            mExtraTime = new TTime(param.CustomMatchProperties.GetIntProperty("ExtraTimeInSeconds") * 1000);
            mRandom = new System.Random();
            // extra time not available in trial mode
            mExtraTimeAllowed = !CPlatform.IsDemoVersion;
            mExtraScoreCounter = 0;
            mExtraScoreThreshold = param.CustomMatchProperties.GetIntProperty("ExtraTimeScoreThreshold");

            mSplitScreen = (param.GameModeId == CSportsGame.EGameModeId.Classic2vs2)
                        || (param.GameModeId == CSportsGame.EGameModeId.Challenge2vs2)
                        || (param.GameModeId == CSportsGame.EGameModeId.Arcade2vs2);

            // The camera, zoom preference and power meter exist only for local players, so later
            // code checks mCamera and mPowerMeter for null.
            if (IsLocal)
            {
                mCamera = new CPlayerCamera((int)ESubEntityId.Camera, param.LocalIndex, mSplitScreen);
                AddSubEntity(mCamera);

                // initialize camera zoom from profile
                CProfileData profileData = GetProfileData();
                if (profileData != null)
                {
                    mCamera.ZoomEnabled = profileData.CameraZoomEnabled;
                }

                string layerName = "PowerMeterWindow";
                if (mSplitScreen)
                {
                    // In split screen each local index gets its own power meter layer, with index
                    // 0 on the left.
                    layerName = (param.LocalIndex == 0) ? "PowerMeterWindowLeft" : "PowerMeterWindowRight";
                }

                // The layer is looked up and configured here but opened only in OnBeginShot. The
                // cast yields null if the layer is not a CPowerMeter.
                mPowerMeter = Engine.Gui.API.LayerManager.GetLayer(layerName) as CPowerMeter;
                if (mPowerMeter != null)
                {
                    mPowerMeter.Speed = param.CustomMatchProperties.GetFloatProperty("PowerMeterSpeed");
                    mPowerMeter.SpeedRate = param.CustomMatchProperties.GetFloatProperty("PowerMeterSpeedRate");
                    mPowerMeter.SpeedLimit = param.CustomMatchProperties.GetFloatProperty("PowerMeterSpeedLimit");
                }
            }

            // Each sub-state registers enter, loop and leave callbacks. A loop callback returns
            // the id of the next sub-state, or its own id to stay.
            mSubStateMachine = new CStateMachine();
            mSubStateMachine.AddState(new TState((int)ESubState.Aiming, OnEnterAimingSubState, OnLoopAimingSubState, OnLeaveAimingSubState));
            mSubStateMachine.AddState(new TState((int)ESubState.Shooting, OnEnterShootingSubState, OnLoopShootingSubState, OnLeaveShootingSubState));
            mSubStateMachine.AddState(new TState((int)ESubState.BallFlying, OnEnterBallFlyingSubState, OnLoopBallFlyingSubState, OnLeaveBallFlyingSubState));
            mSubStateMachine.AddState(new TState((int)ESubState.Zooming, OnEnterZoomingSubState, OnLoopZoomingSubState, OnLeaveZoomingSubState));
            mSubStateMachine.AddState(new TState((int)ESubState.Moving, OnEnterMovingSubState, OnLoopMovingSubState, OnLeaveMovingSubState));
            // RoundCompleted has no callbacks, so once entered the sub-machine rests there until
            // End or Begin.
            mSubStateMachine.AddState(new TState((int)ESubState.RoundCompleted));
        }

        //---------------------------------------------------------------------
        public override void Release()
        {
            // Drops the held ball and the pending basket checks before the base teardown.
            mBall = null;
            mBallsToCheck.Clear();

            base.Release();
        }

        //---------------------------------------------------------------------
        private CProfileData GetProfileData()
        {
            return Engine.Input.API.ControllerManager.GetProfileData<CProfileData>(ControllerId);
        }

        //---------------------------------------------------------------------
        protected override void Restart()
        {
            base.Restart();

            mBall = null;
            mBallsToCheck.Clear();

            // Returns to the first rack and resets every rack so that GetNextBall can hand out
            // their balls again.
            mCurrentRack = 0;

            ResetClock();
            ResetScore();

            for (int i = 0; i < mRacks.Size; ++i)
            {
                mRacks.Get(i).Reset();
            }

            // Closes a power meter left open by an interrupted shot.
            if (mPowerMeter != null)
            {
                Engine.Gui.API.LayerManager.CloseLayer(mPowerMeter);
            }

            // Stops the shot cycle; OnEnterPlayingState begins it again at Aiming.
            mSubStateMachine.End();
        }

        //---------------------------------------------------------------------
        protected override void InitCameras()
        {
            base.InitCameras();

            // Places the camera at the current rack's view with that rack's pitch. When no racks
            // have been added yet, nothing is set.
            if (mCamera != null && mRacks.ValidIndex(mCurrentRack))
            {
                CRack rack = mRacks.Get(mCurrentRack);
                mCamera.Pitch = rack.CameraPitch;
                mCamera.Activate(true, rack.CameraPosition, rack.CameraDirection);
            }
        }

        //---------------------------------------------------------------------
        protected override void EnableDisplay(bool enable)
        {
            base.EnableDisplay(enable);

            if (Display != null)
            {
                // Resets both counters and hides every timed popup so nothing lingers from a
                // previous match. The target score labels appear only in challenge modes.
                if (enable)
                {
                    Display.SetIntegerLabel("ScoreDigits", 0);
                    Display.SetIntegerLabel("TimeDigits", 0);

                    Display.ShowWindow("2Points", false, new Engine.TTime());
                    Display.ShowWindow("3Points", false, new Engine.TTime());
                    Display.ShowWindow("6Points", false, new Engine.TTime());
                    Display.ShowWindow("TimeUp", false, new Engine.TTime());
                    Display.ShowWindow("RoundComplete", false, new Engine.TTime());
                    Display.ShowWindow("ExtraTime", false, new Engine.TTime());
                    Display.ShowWindow("TargetReached", false, new Engine.TTime());

                    bool targetLabelsVisible = GameModeIsChallenge;
                    Display.ShowWindow("TargetBackground", targetLabelsVisible, new Engine.TTime());
                    Display.ShowWindow("Target", targetLabelsVisible, new Engine.TTime());
                    Display.ShowWindow("TargetDigits", targetLabelsVisible, new Engine.TTime());
                    if (targetLabelsVisible)
                    {
                        Display.SetIntegerLabel("TargetDigits", mTargetScore);
                    }

                    if (mSplitScreen)
                    {
                        Display.ShowWindow("ProfilePicture", true, new Engine.TTime());
                        Display.ShowProfilePicture("ProfilePicture", ControllerId);
                    }
                    else
                    {
                        Display.ShowWindow("ProfilePicture", false, new Engine.TTime());
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        public void AddRack(CRack rack)
        {
            // Null racks are ignored, so rack indices match the racks actually added.
            if (rack != null)
            {
                mRacks.Add(rack);
            }
        }

        //---------------------------------------------------------------------
        private bool GameModeIsChallenge
        {
            get { return (PlayerParams.GameModeId == CSportsGame.EGameModeId.Challenge1vs1)
                      || (PlayerParams.GameModeId == CSportsGame.EGameModeId.Challenge2vs2); }
        }

        //---------------------------------------------------------------------
        private bool GameModeIsArcade
        {
            get { return (PlayerParams.GameModeId == CSportsGame.EGameModeId.Arcade1vs1)
                      || (PlayerParams.GameModeId == CSportsGame.EGameModeId.Arcade2vs2); }
        }

        //---------------------------------------------------------------------
        public override void Update(Engine.TTime elapsed)
        {
            base.Update(elapsed);
            mSubStateMachine.Update(elapsed);
        }

        //---------------------------------------------------------------------
        protected override void OnPause(bool pause)
        {
            base.OnPause(pause);

            // Runs only on unpause. mCamera is created in the constructor under the same IsLocal
            // condition.
            if (IsLocal && (!pause))
            {
                // options may have been modified, reload
                CProfileData profileData = GetProfileData();
                if (profileData != null)
                {
                    mCamera.ZoomEnabled = profileData.CameraZoomEnabled;
                }
            }
        }

        //---------------------------------------------------------------------
        protected override void OnEnterPlayingState()
        {
            base.OnEnterPlayingState();
            mSubStateMachine.Begin((int)ESubState.Aiming);
            ResetClock();
            ResetScore();
        }

        //---------------------------------------------------------------------
        protected override int OnLoopPlayingState(Engine.TTime elapsed)
        {
            int nextState = base.OnLoopPlayingState(elapsed);

            // Total playing time, which the results dialog shows as the arcade time.
            MatchDuration += elapsed;

            if (GameModeIsArcade)
            {
                // Arcade modes count down by adding negative elapsed time. UpdateClock clamps the
                // result, and the match finishes once the clock is no longer positive.
                UpdateClock(new TTime(-elapsed.Milliseconds), false);
                if (!Clock.IsPositive)
                {
                    nextState = (int)CStateMachine.ESystemState.Finished;
                }
            }
            else
            {
                // Other modes end when the shot cycle runs out of racks; their clock follows the
                // period timer in OnPeriodTimerUpdate.
                if (mSubStateMachine.CurrentStateId == (int)ESubState.RoundCompleted)
                {
                    nextState = (int)CStateMachine.ESystemState.Finished;
                }
            }

            // Scoring is checked every frame after the time and round checks, so a basket in this
            // same frame still counts. A reached challenge target then ends the match regardless
            // of the clock or racks.
            CheckBallsInBasket();

            if (TargetScoreReached)
            {
                nextState = (int)CStateMachine.ESystemState.Finished;
            }

            return nextState;
        }

        //---------------------------------------------------------------------
        protected override void OnLeavePlayingState()
        {
            base.OnLeavePlayingState();

            mSubStateMachine.End();

            if (mPowerMeter != null)
            {
                Engine.Gui.API.LayerManager.CloseLayer(mPowerMeter);
            }
        }

        //---------------------------------------------------------------------
        protected override void OnPeriodTimerUpdate(TTime periodTimer)
        {
            base.OnPeriodTimerUpdate(periodTimer);

            if (!GameModeIsArcade)
            {
                // Adding the difference sets Clock to periodTimer, within the clamp, while letting
                // UpdateClock refresh the label. For example, a clock of 10000 ms and a timer of
                // 10500 ms adds 500 ms.
                UpdateClock(periodTimer - Clock, false);
            }
        }

        //---------------------------------------------------------------------
        private void ResetClock()
        {
            // Non-arcade modes start at zero; arcade modes start from StartTimeInSeconds, so a
            // value of 60 becomes 60000 ms.
            Clock = new Engine.TTime();

            MatchDuration = new TTime();

            if (GameModeIsArcade)
            {
                int secondsStart = PlayerParams.CustomMatchProperties.GetIntProperty("StartTimeInSeconds");
                Clock = new TTime(secondsStart * 1000);
            }

            // A zero-length update whose only purpose is to force the time label to show the new
            // value.
            UpdateClock(new TTime(), true);
        }

        //---------------------------------------------------------------------
        private void UpdateClock(TTime elapsed, bool forceDisplayUpdate)
        {
            // Remembers the whole-second value so the label is rewritten only when it changes.
            int prevSeconds = Clock.IntSeconds;
            Clock += elapsed;
            TTime newClock = Clock;
            // Keeps the clock within 0..99999 so a countdown cannot go below zero.
            newClock.Clamp(0, 99999);
            Clock = newClock;

            int curSeconds = Clock.IntSeconds;
            if (Display != null)
            {
                if ((curSeconds != prevSeconds) || forceDisplayUpdate)
                {
                    // add half a second so we are fair with the countdown
                    curSeconds = (Clock.Milliseconds + 500) / 1000;
                    Display.SetIntegerLabel("TimeDigits", curSeconds);                    
                }
            }
        }

        //---------------------------------------------------------------------
        protected override int OnLoopRewindingState(TTime elapsed)
        {
            return base.OnLoopRewindingState(elapsed);
        }

        //---------------------------------------------------------------------
        protected override void OnEnterFinishedState()
        {
            base.OnEnterFinishedState();

            if (Display != null)
            {
                // Shows truncated seconds, unlike the rounded value that UpdateClock displays.
                Display.SetIntegerLabel("TimeDigits", Clock.IntSeconds);

                // Round completion takes priority. TimeUp appears only when the target was not
                // reached and the clock is no longer positive, which in arcade means the countdown
                // hit zero.
                if (mSubStateMachine.CurrentStateId == (int)ESubState.RoundCompleted)
                {
                    Display.ShowWindow("RoundComplete", true, new TTime(3000));
                    PlayVoice("RoundComplete");
                }
                else if (!TargetScoreReached)
                {
                    if (!Clock.IsPositive)
                    {
                        Display.ShowWindow("TimeUp", true, new TTime(3000));
                        PlayVoice("TimeUp");
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        protected override int OnLoopFinishedState(TTime elapsed)
        {
            int nextState = base.OnLoopFinishedState(elapsed);

            // we have to keep checking balls in the air to give bonus points...
            // need to be careful because it could be that we challenge score on the last shot but
            // we are in arcade - so just check for basket if we didn't reach score
            if (!TargetScoreReached)
            {
                CheckBallsInBasket();
            }

            return nextState;
        }

        //---------------------------------------------------------------------
        public void ChangeCamera()
        {
            if (mCamera != null)
            {
                mCamera.Change();
            }
        }

        //---------------------------------------------------------------------
        private void PlaceBallInFrontOfCamera()
        {
            if ((mCamera != null) && (mBall != null) && mRacks.ValidIndex(mCurrentRack))
            {
                CRack rack = mRacks.Get(mCurrentRack);

                // Offsets the ball from the camera along the camera's up and look-at axes by the
                // rack's ball height and distance, so the ball sits in view ahead of the camera.
                mBall.Position = (mCamera.Position
                               + (mCamera.Rotation.UpVector * rack.BallHeight)
                               + (mCamera.Rotation.LookAtVector * rack.BallDistance));
            }
        }

        //---------------------------------------------------------------------
        public void ShootBall()
        {
            // Shoots directly from Aiming without the power meter. mShotDeviation is still zero
            // from OnEnterAimingSubState, so the ball leaves at the rack's base speed and angle.
            if ((mBall != null) && (mSubStateMachine.CurrentStateId == (int)ESubState.Aiming))
            {
                mSubStateMachine.ChangeState((int)ESubState.BallFlying);
            }
        }

        //---------------------------------------------------------------------
        public void OnBeginShot()
        {
            // Starts a metered shot. It acts only while aiming with a ball, opens the meter, and
            // then waits in Shooting for OnEndShot.
            if ((mBall != null) && (mSubStateMachine.CurrentStateId == (int)ESubState.Aiming))
            {
                if (mPowerMeter != null)
                {
                    Engine.Gui.API.LayerManager.OpenLayer(mPowerMeter, null);
                }
                mSubStateMachine.ChangeState((int)ESubState.Shooting);
            }
        }

        //---------------------------------------------------------------------
        public void OnEndShot()
        {
            // Acts only during Shooting and only with a meter to read, so repeated calls are
            // ignored.
            if ((mBall != null) && (mPowerMeter != null) && (mSubStateMachine.CurrentStateId == (int)ESubState.Shooting))
            {
                mPowerMeter.Stop();

                // A power of 0.666 counts as ideal, and the error on each side is scaled to -1..1.
                // For example, power 0.833 gives (0.833 - 0.666) / 0.334 = 0.5, and power 0.333
                // gives -0.333 / 0.666 = -0.5.
                float powerDeadZone = 0.666f;
                float powerDeadZoneDiff = mPowerMeter.Power - powerDeadZone;
                if (powerDeadZoneDiff > 0.0f)
                {
                    mShotDeviation.Y = CMath.Clamp(powerDeadZoneDiff / (1.0f - powerDeadZone), 0.0f, 1.0f);
                }
                else
                {
                    mShotDeviation.Y = CMath.Clamp(powerDeadZoneDiff / powerDeadZone, -1.0f, 0.0f);
                }

                // Next(-10, 10) returns -10..9, so the sign is -1, 0 or +1. The sideways error
                // takes the size of the power error; for example, Y = -0.5 with sign +1 gives X =
                // 0.5, and sign 0 gives no sideways error.
                float directionalDeviation = CMath.Sign(mRandom.Next(-10, 10));
                mShotDeviation.X = CMath.Abs(mShotDeviation.Y) * directionalDeviation;

                mSubStateMachine.ChangeState((int)ESubState.BallFlying);
            }
        }

        //---------------------------------------------------------------------
        private TVector3 GetBallVelocity()
        {
            // Stays at zero when there is no valid rack or camera.
            TVector3 velocity = new Engine.TVector3();

            if (mRacks.ValidIndex(mCurrentRack) && (mCamera != null))
            {
                CRack rack = mRacks.Get(mCurrentRack);

                // Applies the rack's shoot angle as pitch and the sideways error, scaled by 1.5,
                // as yaw, both on top of the camera rotation.
                TAngle3 deviation = new Engine.TAngle3(TAngle.Zero, new TAngle(rack.BallShootAngle), TAngle.Zero);
                deviation.Yaw += (new TAngle(mShotDeviation.X * 1.5f));
                TVector3 direction = (mCamera.Rotation + deviation).LookAtVector;

                // Speed scales with the power error. With Y = 0.5 and a bias of 0.2 the ball gets
                // 1.1 times the rack velocity; with Y = -1 and the same bias it gets 0.8 times.
                velocity = direction * rack.BallShootVelocity * (1.0f + (mShotDeviation.Y * rack.BallShootVelocityBias));
            }

            return velocity;
        }

        //---------------------------------------------------------------------
        private bool UpdateMovement(TTime elapsed, TTime loopTime)
        {
            // Returns true while the move is in progress. It returns false once the move has
            // finished (after advancing mCurrentRack), or when there is no next rack or no camera;
            // OnLoopMovingSubState treats false as the end of the move.
            bool moved = false;

            if (mMoveDuration.IsPositive &&
                (mCamera != null) &&
                mRacks.ValidIndex(mCurrentRack) &&
                mRacks.ValidIndex(mCurrentRack + 1))
            {
                bool increaseIndex = (loopTime.Milliseconds > mMoveDuration.Milliseconds);
                // Alpha is the fraction of mMoveDuration elapsed, so 500 ms into 2000 ms gives
                // 0.25. Past the duration it clamps at 1, so the last frame lands exactly on the
                // next rack's view.
                float alpha = CMath.Clamp(loopTime.FloatSeconds / mMoveDuration.FloatSeconds, 0f, 1f);

                CRack curRack = mRacks.Get(mCurrentRack);
                CRack nextRack = mRacks.Get(mCurrentRack + 1);
                mCamera.Interpolate(curRack.CameraPosition, curRack.CameraDirection,
                                    nextRack.CameraPosition, nextRack.CameraDirection, alpha);

                if (increaseIndex)
                {
                    mCurrentRack++;
                }

                moved = !increaseIndex;
            }

            return moved;
        }

        //---------------------------------------------------------------------
        private void OnEnterAimingSubState()
        {
            // Clearing mBall makes the Aiming loop fetch the next ball. The shot error is reset so
            // that an unmetered ShootBall goes straight.
            mBall = null;
            mShotDeviation = new TVector2();

            if (mRacks.ValidIndex(mCurrentRack) && (mCamera != null))
            {
                CRack rack = mRacks.Get(mCurrentRack);
                mCamera.Activate(false, rack.CameraPosition, rack.CameraDirection);
            }
        }

        //---------------------------------------------------------------------
        private int OnLoopAimingSubState(TTime elapsed)
        {
            ESubState nextState = ESubState.Aiming;

            // Fetches a ball only while none is held. Once a ball is placed, the state waits for
            // ShootBall or OnBeginShot.
            if ((mBall == null) && mRacks.ValidIndex(mCurrentRack))
            {
                CRack currentRack = mRacks.Get(mCurrentRack);

                mBall = currentRack.GetNextBall();
                if (mBall != null)
                {
                    PlaceBallInFrontOfCamera();
                }
                else if (!GameModeIsArcade)
                {
                    if (mCurrentRack == mRacks.Size - 1)
                    {
                        nextState = ESubState.RoundCompleted;
                    }
                    else
                    {
                        nextState = ESubState.Moving;
                    }
                }
            }

            return (int)nextState;
        }

        //---------------------------------------------------------------------
        private void OnLeaveAimingSubState()
        {
        }

        //---------------------------------------------------------------------
        private void OnEnterShootingSubState()
        {
        }

        //---------------------------------------------------------------------
        private int OnLoopShootingSubState(TTime elapsed)
        {
            // Stays in Shooting until OnEndShot switches to BallFlying.
            return (int)ESubState.Shooting;
        }

        //---------------------------------------------------------------------
        private void OnLeaveShootingSubState()
        {
        }

        //---------------------------------------------------------------------
        private void OnEnterBallFlyingSubState()
        {
            if (mBall != null)
            {
                // Velocity is set before the ball joins the physics simulation. The shot is
                // counted at launch, before it can score, and the ball is queued for basket
                // checks.
                mBall.LinearVelocity = GetBallVelocity();
                mBall.AddToSimulation();
                mShotsTaken++;
                mBallsToCheck.Add(mBall);
            }
        }

        //---------------------------------------------------------------------
        private int OnLoopBallFlyingSubState(TTime elapsed)
        {
            ESubState nextState = ESubState.BallFlying;

            // After 800 ms of flight the shot moves on to Zooming.
            if ((mSubStateMachine.CurrentStateLoopTime.Milliseconds > 800))
            {
                nextState = ESubState.Zooming;
            }

            return (int)nextState;
        }

        //---------------------------------------------------------------------
        private void OnLeaveBallFlyingSubState()
        {
        }

        //---------------------------------------------------------------------
        private void OnEnterZoomingSubState()
        {
            // Zooms to 0.5 outside arcade modes; OnLeaveZoomingSubState restores 1.
            if (mCamera != null && !GameModeIsArcade)
            {
                mCamera.Zoom(0.5f);
            }

            // The meter closes once the shot is in the air.
            if (mPowerMeter != null)
            {
                Engine.Gui.API.LayerManager.CloseLayer(mPowerMeter);
            }
        }

        //---------------------------------------------------------------------
        private int OnLoopZoomingSubState(TTime elapsed)
        {
            ESubState nextState = ESubState.Zooming;

            // Arcade modes return to Aiming after a fixed 1000 ms. Other modes wait until the ball
            // drops below 40% of the basket height or 2000 ms pass; for example, a basket at
            // height 3 gives a cutoff of 1.2.
            if (mRacks.ValidIndex(mCurrentRack) && (mBall != null))
            {
                CRack currentRack = mRacks.Get(mCurrentRack);
                int loopTimeInMs = mSubStateMachine.CurrentStateLoopTime.Milliseconds;

                if (GameModeIsArcade)
                {
                    if (loopTimeInMs > 1000)
                    {
                        nextState = ESubState.Aiming;
                    }
                }
                else
                {
                    TVector3 ballPos = mBall.Position;
                    if ((ballPos.Y < currentRack.BasketPosition.Y * 0.4f) ||
                        (loopTimeInMs > 2000))
                    {
                        nextState = ESubState.Aiming;
                    }
                }
            }

            return (int)nextState;
        }

        //---------------------------------------------------------------------
        private void OnLeaveZoomingSubState()
        {
            if (mCamera != null && !GameModeIsArcade)
            {
                mCamera.Zoom(1f);
            }
        }

        //---------------------------------------------------------------------
        private void OnEnterMovingSubState()
        {
        }

        //---------------------------------------------------------------------
        private int OnLoopMovingSubState(TTime elapsed)
        {
            ESubState nextState = ESubState.Moving;

            // Returns to Aiming once UpdateMovement reports the move is over.
            if (!UpdateMovement(elapsed, mSubStateMachine.CurrentStateLoopTime))
            {
                nextState = ESubState.Aiming;
            }

            return (int)nextState;
        }

        //---------------------------------------------------------------------
        private void OnLeaveMovingSubState()
        {
        }

        //---------------------------------------------------------------------
        private void PlayVoice(string name)
        {
            if (PlayerParams.VoicePlayer != null)
            {
                if (mSplitScreen)
                {
                    // In split screen the voice is panned toward the player's half: -1 for local
                    // index 0 and +1 otherwise.
                    float direction = (PlayerParams.LocalIndex == 0) ? -1 : 1;
                    PlayerParams.VoicePlayer.Play(name, direction);
                }
                else
                {
                    PlayerParams.VoicePlayer.Play(name);
                }
            }
        }

        //---------------------------------------------------------------------
        private void CheckBallsInBasket()
        {
            for (int i = 0; i < mBallsToCheck.Size; ++i)
            {
                CBasketBall ball = mBallsToCheck.Get(i);

                // A scoring ball is removed from the list so later frames do not count it again,
                // and the net sound plays at the ball's position.
                if (ball.IsInsideBasket)
                {
                    mBallsToCheck.RemoveAt(i);

                    IncreaseScore(ball.IsBonusBall);

                    Engine.Audio.API.SoundPlayer.PlaySound3D("ImpactNet", ball.Position);
                }
            }
        }

        //---------------------------------------------------------------------
        private void ResetScore()
        {
            // Zeros every counter that feeds the score, accuracy and extra-time bonus, and hides
            // popups still timed from the previous match.
            MatchScore = 0;
            mShotsTaken = 0;
            mShotsScored = 0;
            ScoringPercentage = 0;
            mExtraScoreCounter = 0;

            if (Display != null)
            {
                Display.SetIntegerLabel("ScoreDigits", MatchScore);

                Display.ShowWindow("2Points", false, new Engine.TTime());
                Display.ShowWindow("3Points", false, new Engine.TTime());
                Display.ShowWindow("6Points", false, new Engine.TTime());
                Display.ShowWindow("TimeUp", false, new Engine.TTime());
                Display.ShowWindow("RoundComplete", false, new Engine.TTime());
                Display.ShowWindow("ExtraTime", false, new Engine.TTime());
                Display.ShowWindow("TargetReached", false, new Engine.TTime());

                bool targetLabelsVisible = GameModeIsChallenge;
                Display.ShowWindow("TargetBackground", targetLabelsVisible, new Engine.TTime());
                Display.ShowWindow("Target", targetLabelsVisible, new Engine.TTime());
                Display.ShowWindow("TargetDigits", targetLabelsVisible, new Engine.TTime());
            }
        }

        //---------------------------------------------------------------------
        private void IncreaseScore(bool bonusBall)
        {
            mShotsScored++;
            if (mShotsTaken > 0)
            {
                // Uses integer division, so 3 baskets from 4 shots gives 75.
                ScoringPercentage = (mShotsScored * 100) / mShotsTaken;
            }

            // An arcade basket is always worth 2 points, bonus balls included, and it also feeds
            // the extra-time counter.
            if (GameModeIsArcade)
            {
                MatchScore += 2;
                mExtraScoreCounter += 2;

                if (Display != null)
                {
                    Display.ShowWindow("2Points", true, new Engine.TTime(1000));
                }

                // Extra time is granted only while playing, so not for balls landing after the
                // finish, and only outside the demo build. It is granted each time the counter
                // reaches the threshold; with a threshold of 10, that is every fifth basket. The
                // counter then returns to zero and UpdateClock adds mExtraTime with a forced label
                // refresh.
                if (IsPlaying && mExtraTimeAllowed &&
                    (mExtraScoreCounter >= mExtraScoreThreshold))
                {
                    mExtraScoreCounter = 0;

                    if (Display != null)
                    {
                        Display.ShowWindow("ExtraTime", true, new Engine.TTime(1500));
                    }
                    PlayVoice("ExtraTime");

                    UpdateClock(mExtraTime, true);
                }
                else
                {
                    PlayVoice("2Points");
                }
            }
            else
            {
                // Other modes give 3 points, or 6 for a bonus ball.
                MatchScore += bonusBall ? 6 : 3;

                if (Display != null)
                {
                    Display.ShowWindow(bonusBall ? "6Points" : "3Points", true, new Engine.TTime(1000));
                }

                // Reaching a challenge target replaces the points voice and hides any end-of-match
                // messages already showing.
                if (TargetScoreReached)
                {
                    if (Display != null)
                    {
                        Display.ShowWindow("TimeUp", false, new Engine.TTime());
                        Display.ShowWindow("RoundComplete", false, new Engine.TTime());
                        Display.ShowWindow("TargetReached", true, new Engine.TTime(2000));
                    }

                    PlayVoice("TargetReached");
                }
                else
                {
                    PlayVoice(bonusBall ? "6Points" : "3Points");
                }
            }

            if (Display != null)
            {
                Display.SetIntegerLabel("ScoreDigits", MatchScore);
            }
        }

        //---------------------------------------------------------------------
        protected override void StoreMatchResultInProfile(int matchIndex)
        {
            CProfileData profileData = GetProfileData();
            if (profileData != null)
            {
                // Saves the score and the final clock under the match index when a profile is
                // available.
                profileData.StoreMatchResult(matchIndex, MatchScore, Clock);
            }
        }

        //---------------------------------------------------------------------
        protected override void SubmitScores()
        {
            if (PlayerParams.PublishScores)
            {
                int scoreToPublish = MatchScore;

                // Challenge rankings publish the profile's computed challenge score, falling back
                // to the match score when there is no profile. The same value goes to both the
                // global and the local board.
                if (GameModeIsChallenge)
                {
                    // we want our ranking to be challenge wins
                    CProfileData profileData = GetProfileData();
                    if (profileData != null)
                    {
                        scoreToPublish = profileData.ComputeChallengeScore();
                    }
                }

                Engine.Games.API.ScoreBoardManager.InsertGlobalScore(PlayerParams.GameModeId, PlayerParams.StageId,
                                                              Name, scoreToPublish);
                Engine.Games.API.ScoreBoardManager.InsertLocalScore(PlayerParams.GameModeId, PlayerParams.StageId,
                                                             Name, scoreToPublish);
            }
        }

        //---------------------------------------------------------------------
        public bool TargetScoreReached
        {
            get
            {
                // False in every non-challenge mode, so arcade and classic matches never finish on
                // score.
                return GameModeIsChallenge && (MatchScore >= mTargetScore);
            }
        }
    };
} // namespace Basket
