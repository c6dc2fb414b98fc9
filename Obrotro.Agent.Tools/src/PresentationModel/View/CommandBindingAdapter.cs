/*
 * Mirrors a view model's observable list of command bindings into the CommandBindings of a UI
 * element. The constructor copies the list's current items and subscribes to its change
 * notifications, and each later change is replayed on the element. Unregister unsubscribes and
 * removes the bindings the list holds at that moment.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using Obrotro.Agent.Tools.PresentationModel.ViewModel;
using System.Windows.Input;

namespace Obrotro.Agent.Tools.PresentationModel.View
{
    internal sealed class CommandBindingAdapter
    {
        public CommandBindingAdapter(UIElement uiElement, IHaveCommandBindings commandBindingsSource)
        {
            if (uiElement == null)
            {
                throw new ArgumentNullException("uiElement");
            }

            if (commandBindingsSource == null)
            {
                throw new ArgumentNullException("commandBindingsSource");
            }

            Element = uiElement;

            CommandBindingsSource = commandBindingsSource;
            // The handler keeps a reference from the source list to this adapter and the element
            // until Unregister removes it.
            CommandBindingsSource.CommandBindings.CollectionChanged += OnCommandBindingsChanged;

            CommandBindings.AddRange(CommandBindingsSource.CommandBindings);
        }

        public void Unregister()
        {
            CommandBindingsSource.CommandBindings.CollectionChanged -= OnCommandBindingsChanged;

            // Only bindings still in the source are removed here. Bindings removed from it earlier
            // already left the element through the Remove notification.
            foreach (var commandBinding in CommandBindingsSource.CommandBindings)
            {
                CommandBindings.Remove(commandBinding);
            }
        }

        private void OnCommandBindingsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // New items are appended at the end of the element's collection, whatever
                    // their index in the source.
                    CommandBindings.AddRange(args.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (CommandBinding item in args.OldItems)
                    {
                        CommandBindings.Remove(item);
                    }

                    break;
                // Both actions remove the old items and add the new ones. The source's indices are
                // not used, since the element may hold bindings of its own.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // A Move lists the same binding in OldItems and NewItems, so it leaves the
                    // element's collection and is appended again.
                    for (var i = 0; i < args.OldItems.Count; ++i)
                    {
                        CommandBindings.Remove((CommandBinding) args.OldItems[i]);
                    }

                    for (var i = 0; i < args.NewItems.Count; ++i)
                    {
                        CommandBindings.Add((CommandBinding) args.NewItems[i]);
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Clear also drops bindings the element got from elsewhere. Only the source's
                    // current items are added back.
                    CommandBindings.Clear();
                    CommandBindings.AddRange(CommandBindingsSource.CommandBindings);
                    break;
            }
        }

        private CommandBindingCollection CommandBindings
        {
            // Read through to the element each time, so the adapter keeps no copy of its own.
            get { return Element.CommandBindings; }
        }

        private UIElement Element { get; set; }

        private IHaveCommandBindings CommandBindingsSource { get; set; }
    }
}
