using System;

namespace Mirelix
{
    /// <summary>
    /// A named state of the state machine of T. EnterFromEvent gets the state left, ExitToEvent the state
    /// entered next.
    /// </summary>
    public class State<T>
    {
        private readonly string name;

        public event Action<State<T>> EnterFromEvent;
        public event Action<State<T>> ExitToEvent;

        public State(string name)
        {
            this.name = name;
        }

        internal void Enter(State<T> from)
        {
            EnterFromEvent?.Invoke(from);
        }

        internal void Exit(State<T> to)
        {
            ExitToEvent?.Invoke(to);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
