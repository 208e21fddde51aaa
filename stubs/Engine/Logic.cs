// Stand-in for the maker's engine (namespace Engine.Logic), which isn't available: entities, the world
// that updates them and the state machines, written from the game's calls.
using System.Collections.Generic;
using System.Linq;

namespace Engine.Logic
{
    public delegate void StateEnterCallback();
    public delegate int StateLoopCallback( TTime elapsed );
    public delegate void StateLeaveCallback();

    public class CEntity
    {
        private List<CEntity> mSubEntities = new List<CEntity>();

        protected CEntity( int entityId )
        {
            Id = entityId;
            Enabled = true;
        }

        internal int Id { get; private set; }

        protected internal bool Enabled { get; set; }

        protected internal int UpdateOrder { get; set; }

        public virtual void Update( TTime elapsed )
        {
            foreach ( CEntity subEntity in mSubEntities )
            {
                if ( subEntity.Enabled )
                {
                    subEntity.Update( elapsed );
                }
            }
        }

        public virtual void Release() { }

        protected void AddSubEntity( CEntity subEntity )
        {
            mSubEntities.Add( subEntity );
        }
    }

    public struct TState
    {
        internal int Id;
        internal StateEnterCallback OnEnter;
        internal StateLoopCallback OnLoop;
        internal StateLeaveCallback OnLeave;

        public TState( int stateId ) : this( stateId, null, null, null ) { }

        public TState( int stateId, StateEnterCallback onEnter, StateLoopCallback onLoop, StateLeaveCallback onLeave )
        {
            Id = stateId;
            OnEnter = onEnter;
            OnLoop = onLoop;
            OnLeave = onLeave;
        }
    }

    /// <summary>
    /// Enters a state, loops it every update until its loop returns another state id, and leaves it.
    /// End stops the machine and keeps the last state id readable.
    /// </summary>
    public class CStateMachine
    {
        /// <summary>The states the engine's own machines use (players, matches).</summary>
        public enum ESystemState
        {
            Waiting = 1000,
            Playing,
            Finishing,
            Results,
            Finished,
        }

        private Dictionary<int, TState> mStates = new Dictionary<int, TState>();
        private TTime mLoopTime;

        public CStateMachine()
        {
            CurrentStateId = -1;
        }

        public int CurrentStateId { get; private set; }

        public TTime CurrentStateLoopTime { get { return mLoopTime; } }

        internal bool Running { get; private set; }

        public void AddState( TState state )
        {
            mStates[state.Id] = state;
        }

        public void Begin( int stateId )
        {
            Running = true;
            Enter( stateId );
        }

        public void ChangeState( int stateId )
        {
            Leave();
            Enter( stateId );
        }

        public void Update( TTime elapsed )
        {
            TState state;
            if ( Running && mStates.TryGetValue( CurrentStateId, out state ) && state.OnLoop != null )
            {
                mLoopTime += elapsed;
                int next = state.OnLoop( elapsed );
                if ( Running && next != CurrentStateId )
                {
                    ChangeState( next );
                }
            }
        }

        public void End()
        {
            if ( Running )
            {
                Leave();
                Running = false;
            }
        }

        private void Enter( int stateId )
        {
            CurrentStateId = stateId;
            mLoopTime = new TTime();
            TState state;
            if ( mStates.TryGetValue( stateId, out state ) && state.OnEnter != null )
            {
                state.OnEnter();
            }
        }

        private void Leave()
        {
            TState state;
            if ( mStates.TryGetValue( CurrentStateId, out state ) && state.OnLeave != null )
            {
                state.OnLeave();
            }
        }
    }
}

namespace Engine.Logic.API
{
    /// <summary>Entities by id, updated in UpdateOrder while enabled; cleared when a match ends.</summary>
    public static class World
    {
        private static Dictionary<int, CEntity> mEntities = new Dictionary<int, CEntity>();

        public static void AddEntity( CEntity entity )
        {
            mEntities[entity.Id] = entity;
        }

        public static T GetEntityAs<T>( int entityId ) where T : CEntity
        {
            CEntity entity;
            return mEntities.TryGetValue( entityId, out entity ) ? entity as T : null;
        }

        internal static void Update( TTime elapsed )
        {
            foreach ( CEntity entity in mEntities.Values.OrderBy( e => e.UpdateOrder ).ToList() )
            {
                if ( entity.Enabled )
                {
                    entity.Update( elapsed );
                }
            }
        }

        internal static void Clear()
        {
            foreach ( CEntity entity in mEntities.Values )
            {
                entity.Release();
            }
            mEntities.Clear();
        }
    }
}
