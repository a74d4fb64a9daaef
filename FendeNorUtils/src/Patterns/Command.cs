/*
 * A command wraps a parameterless delegate and an enabled flag. Setting IsEnabled to a different
 * value raises EnableChanged with the new value, while setting the same value raises nothing. A
 * Commander subclass receives a command in its constructor, subscribes to that event there and
 * implements HandleEnableChangedEvent to react.
 */
using System;


namespace FendeNor.Utils.Patterns
{
    public class Command 
    {
        public class EnableChangedEventArgs : EventArgs
        {
            public bool IsEnabled
            {
                get { return _isEnabled; }
            }
            private bool _isEnabled = false;
            
            public EnableChangedEventArgs(bool isEnabled)
            {
                _isEnabled = isEnabled;
            }
        }
        public delegate void Action();



        public delegate void EnableChangedEventHandler(object sender, EnableChangedEventArgs e);
        public virtual event EnableChangedEventHandler EnableChanged;

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    if (EnableChanged != null)
                    {
                        EnableChanged(this, new EnableChangedEventArgs(IsEnabled));
                    }
                }
            }
        }
        /// <summary>
        /// Commands start enabled, so a Commander is first notified only when the flag becomes
        /// false.
        /// </summary>
        private bool _isEnabled = true;

        private Action _action;
        
        public Command(Action action)
        {
            _action = action;   
        }

        /// <summary>
        /// Runs the delegate whatever the value of IsEnabled; a null action passed to the
        /// constructor throws here.
        /// </summary>
        public void Execute()
        {
            _action.Invoke();
        }

        

    }






    public abstract class Commander 
    {
        protected Command command;
        
        /// <summary>
        /// Subscribes during construction and never unsubscribes, so the command keeps a reference
        /// to this commander for as long as the command lives.
        /// </summary>
        protected Commander(Command command)
        {
            this.command = command;
            this.command.EnableChanged += new Command.EnableChangedEventHandler(HandleEnableChangedEvent);
        }

        protected abstract void HandleEnableChangedEvent(object sender, Command.EnableChangedEventArgs e);


    
    }
}
