/*
 * Runs a named list of actions as one step that a UI can watch. Start runs the tasks in order and
 * raises TaskCompleted after each one, while IsActive and IconId show whether the step is running
 * and how it ended. Text, IconId and IsActive are kept in a property bag, and the bag's change
 * events are raised again as this object's PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Obrotro.Agent.Tools.PresentationModel.Collections;

namespace Obrotro.Agent.Tools.AgentConfiguration
{
    public class CommitAction : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for Text, IconId and IsActive; Set and Get pass straight through to it.
        /// </summary>
        private readonly ConcurrentPropertyBag _propertyBag;

        public CommitAction(string text, params Action[] tasks)
        {
            _propertyBag = new ConcurrentPropertyBag();
            // Raises the bag's change events again with this instance as sender, so bound views
            // see every change to a bag-backed property.
            _propertyBag.PropertyChanged += (s, e) => OnPropertyChanged(e.PropertyName);
            Text = text;
            Tasks = tasks;
        }

        #region PUBLIC PROPERTIES

        public Action[] Tasks { get; private set; }

        public Enum IconId 
        { 
            get { return Get<Enum>("IconId"); }
            set { Set("IconId", value); }
        }

        public bool IsActive
        {
            get { return Get<bool>("IsActive"); }
            set { Set("IsActive", value); }
        }

        public string Text
        {
            get { return Get<string>("Text"); }
            set { Set("Text", value); }
        }

        /// <summary>
        /// A plain auto-property outside the bag, so setting it raises no PropertyChanged. Start
        /// reads it only between tasks, so a task that is already running is not interrupted.
        /// </summary>
        public bool CancelRequested { get; set; }
        #endregion

        public void Start()
        {
            IsActive = true;
            IconId = ImageId.Unknown;
            try
            {                
                foreach (var t in Tasks)
                {
                    // A cancel seen before task n means task n and all later tasks never run and
                    // the icon ends as Failure; the finally block still resets IsActive.
                    if (CancelRequested)
                    {
                        IconId = ImageId.Failure;
                        return;
                    }

                    t();

                    OnTaskCompleted();
                }

                // Reached only when every task ran with no cancel and no exception; an empty Tasks
                // array comes straight here.
                IconId = ImageId.Success;
            }
            catch
            {
                // Sets the failure icon before rethrowing, so the caller still receives the
                // original exception.
                IconId = ImageId.Failure;
                throw;
            }
            finally
            {
                IsActive = false;
            }
        }

        #region INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler TaskCompleted;
        #endregion

        bool Set<T>(string name, T value)
        {
            return _propertyBag.Set(name, value);
        }

        T Get<T>(string name)
        {
            return _propertyBag.Get<T>(name);
        }

        void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        void OnTaskCompleted()
        {
            var handler = TaskCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
