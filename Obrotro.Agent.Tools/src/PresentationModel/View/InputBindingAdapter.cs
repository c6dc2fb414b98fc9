/*
 * Keeps a UI element's InputBindings in step with a view model's observable list of input
 * bindings, from construction until Unregister. Construction adds the current items and subscribes
 * to changes. Each notification is then applied item by item to the element.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using Obrotro.Agent.Tools.PresentationModel.ViewModel;
using System.Windows.Input;

namespace Obrotro.Agent.Tools.PresentationModel.View
{
    /// <summary>
    /// Does for InputBindings what CommandBindingAdapter does for command bindings.
    /// </summary>
    internal sealed class InputBindingAdapter
    {
        public InputBindingAdapter(UIElement uiElement, IHaveInputBindings inputBindingsSource)
        {
            if (uiElement == null)
            {
                throw new ArgumentNullException("uiElement");
            }

            if (inputBindingsSource == null)
            {
                throw new ArgumentNullException("inputBindingsSource");                
            }

            Element = uiElement;

            InputBindingsSource = inputBindingsSource;
            // The subscription keeps this adapter and its element reachable from the source list
            // until Unregister runs.
            InputBindingsSource.InputBindings.CollectionChanged += OnInputBindingsChanged;

            // Bindings already in the source when the adapter is built are copied here. Later ones
            // arrive through the change handler.
            InputBindings.AddRange(InputBindingsSource.InputBindings);
        }

        public void Unregister()
        {
            InputBindingsSource.InputBindings.CollectionChanged -= OnInputBindingsChanged;

            // The source's current items are removed. Items it dropped earlier left the element
            // when their Remove notification arrived.
            foreach (var inputBinding in InputBindingsSource.InputBindings)
            {
                InputBindings.Remove(inputBinding);
            }
        }

        private void OnInputBindingsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:                    
                    // Added bindings go to the end of the element's collection, not to the index
                    // they hold in the source.
                    InputBindings.AddRange(args.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (InputBinding item in args.OldItems)
                    {
                        InputBindings.Remove(item);
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // The old items are removed and the new ones added by item, not at the source's
                    // indices, since the element may hold bindings of its own.
                    for (var i = 0; i < args.OldItems.Count; ++i)
                    {
                        // For a Move, the moved binding appears in both lists, so it ends up at
                        // the end of the element's collection.
                        InputBindings.Remove((InputBinding) args.OldItems[i]);
                    }

                    for (var i = 0; i < args.NewItems.Count; ++i)
                    {
                        InputBindings.Add((InputBinding) args.NewItems[i]);
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Bindings the element held apart from the source are lost here too.
                    // Afterwards the element holds exactly the source's items.
                    InputBindings.Clear();
                    InputBindings.AddRange(InputBindingsSource.InputBindings);
                    break;
            }
        }

        private InputBindingCollection InputBindings
        {
            // Always the element's live collection, so changes land on the element directly.
            get { return Element.InputBindings; }
        }

        private UIElement Element { get; set; }

        private IHaveInputBindings InputBindingsSource { get; set; }
    }
}
