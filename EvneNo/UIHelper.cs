/*
 * Stateless WPF helpers for element visibility, tree searches, behavior lifetime, Telerik
 * drag-and-drop wiring, colour conversion and a few display tasks. Downward searches walk the
 * visual tree breadth-first through a queue, and upward searches follow visual or logical parents
 * until a match or the root. SetAutoDetach links a behavior to its element's Unloaded and Loaded
 * events, so it detaches when the element leaves the tree and reattaches when it returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Color = System.Windows.Media.Color;

namespace EvneNo
{
    public static class UIHelper
    {
        /// <summary>
        /// Appended to column headers when times are shown in GMT and removed when local time is
        /// shown.
        /// </summary>
        public const string GmtSuffix = " (GMT)";

        public static void SetVisible(this UIElement el, bool visible)
        {
            if (el == null)
            {
                throw new ArgumentNullException(nameof(el));
            }

            // Not visible means Collapsed, so the element also gives up its layout space.
            el.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public static bool IsVisible(this UIElement el)
        {
            if (el == null)
            {
                throw new ArgumentNullException(nameof(el));
            }

            // Only Visible counts as visible; Hidden and Collapsed both return false.
            return el.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Lazily yields matching descendants in breadth-first order, not including obj itself.
        /// When name is given, only FrameworkElements with that Name match.
        /// </summary>
        public static IEnumerable<T> GetChildObjects<T>(this DependencyObject obj, string name = null)
            where T : DependencyObject
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(obj);

            do
            {
                DependencyObject parent = queue.Dequeue();

                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                    T typedChild = child as T;
                    if (typedChild != null)
                    {
                        if (name.IsNullOrEmpty() || ((FrameworkElement)child).Name == name)
                        {
                            yield return typedChild;
                        }
                    }

                    // Every child is queued whether or not it matched, so matches nested under
                    // other matches are found too.
                    queue.Enqueue(child);
                }
            } while (queue.Count > 0);
        }

        /// <summary>
        /// Returns the nearest visual ancestor of type T, with the given Name if one is supplied.
        /// The search starts at the parent, so obj itself is never returned, and the result is null
        /// when obj is null or the root is reached.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject obj, string name = null)
            where T : DependencyObject
        {
            if (obj == null)
            {
                return null;
            }

            DependencyObject parent = obj;
            do
            {
                parent = VisualTreeHelper.GetParent(parent);
                if (parent == null)
                {
                    return null;
                }

                T result = parent as T;
                if (result != null && (name.IsNullOrEmpty() || ((FrameworkElement)parent).Name == name))
                {
                    return result;
                }
            } while (true);
        }

        /// <summary>
        /// Same search over the logical Parent chain; it returns null at the first parent that is
        /// not a FrameworkElement.
        /// </summary>
        public static T FindParent<T>(this FrameworkElement obj, string name = null)
            where T : FrameworkElement
        {
            if (obj == null)
            {
                return null;
            }

            FrameworkElement parent = obj;

            do
            {
                parent = parent.Parent as FrameworkElement;
                if (parent == null)
                {
                    return null;
                }

                T result = parent as T;
                if (result != null && (name.IsNullOrEmpty() || result.Name == name))
                {
                    return result;
                }
            } while (true);
        }

        /// <summary>
        /// On Unloaded the behavior detaches and waits for Loaded; on Loaded it reattaches and
        /// waits for Unloaded again. Each handler removes itself before adding the other, so only
        /// one is hooked at a time. The associated object must be a FrameworkElement.
        /// </summary>
        public static void SetAutoDetach(this IAttachedObject behavior)
        {
            if (behavior == null)
            {
                throw new ArgumentNullException(nameof(behavior));
            }

            FrameworkElement element = behavior.AssociatedObject as FrameworkElement;
            if (element == null)
            {
                throw new ApplicationException("The behavior doesn't have a framework element associated.");
            }

            // Both are declared before being assigned so that each lambda can refer to the other
            // handler.
            RoutedEventHandler onUnloaded = null;
            RoutedEventHandler onLoaded = null;

            onUnloaded = (sender, e) =>
            {
// ReSharper disable AccessToModifiedClosure
                element.Unloaded -= onUnloaded;
                behavior.Detach();
                element.Loaded += onLoaded;
// ReSharper restore AccessToModifiedClosure
            };

            onLoaded = (sender, e) =>
            {
// ReSharper disable AccessToModifiedClosure
                element.Loaded -= onLoaded;
                behavior.Attach(element);
                element.Unloaded += onUnloaded;
// ReSharper restore AccessToModifiedClosure
            };

            // The cycle starts from Unloaded because the behavior is already attached when this
            // runs.
            element.Unloaded += onUnloaded;
        }

        public static void DetachBehaviors(this DependencyObject obj, bool recursive = true)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // In recursive mode, obj and its whole visual subtree are walked breadth-first and
            // every behavior found is detached; otherwise only obj's own behaviors are detached.
            if (recursive)
            {
                Queue<DependencyObject> queue = new Queue<DependencyObject>();
                queue.Enqueue(obj);
                do
                {
                    DependencyObject parent = queue.Dequeue();

                    foreach (Behavior behavior in Interaction.GetBehaviors(parent))
                    {
                        behavior.Detach();
                    }

                    int count = VisualTreeHelper.GetChildrenCount(parent);
                    for (int i = 0; i < count; i++)
                    {
                        queue.Enqueue(VisualTreeHelper.GetChild(parent, i));
                    }
                } while (queue.Count > 0);
            }
            else
            {
                foreach (Behavior behavior in Interaction.GetBehaviors(obj))
                {
                    behavior.Detach();
                }
            }
        }

        /// <summary>
        /// Adds or removes the Telerik drop query and drop info handlers on element. A null element
        /// does nothing and null handlers are skipped, and removal needs the same delegate
        /// instances that were added.
        /// </summary>
        public static void SubscribeForDrop(DependencyObject element, bool subscribe,
            EventHandler<Telerik.Windows.Controls.DragDrop.DragDropQueryEventArgs> onDropQuery,
            EventHandler<Telerik.Windows.Controls.DragDrop.DragDropEventArgs> onDropInfo)
        {
            if (element == null)
            {
                return;
            }

            if (subscribe)
            {
                if (onDropQuery != null)
                {
                    Telerik.Windows.Controls.DragDrop.RadDragAndDropManager.AddDropQueryHandler(element, onDropQuery);
                }

                if (onDropInfo != null)
                {
                    Telerik.Windows.Controls.DragDrop.RadDragAndDropManager.AddDropInfoHandler(element, onDropInfo);
                }
            }
            else
            {
                if (onDropQuery != null)
                {
                    Telerik.Windows.Controls.DragDrop.RadDragAndDropManager.RemoveDropQueryHandler(element, onDropQuery);
                }

                if (onDropInfo != null)
                {
                    Telerik.Windows.Controls.DragDrop.RadDragAndDropManager.RemoveDropInfoHandler(element, onDropInfo);
                }
            }
        }

        /// <summary>
        /// Drag-side counterpart of SubscribeForDrop, with the same null rules and the same need to
        /// pass the added delegates when unsubscribing.
        /// </summary>
        public static void SubscribeForDrag(DependencyObject element, bool subscribe,
            EventHandler<Telerik.Windows.Controls.DragDrop.DragDropQueryEventArgs> onDragQuery,
            EventHandler<Telerik.Windows.Controls.DragDrop.DragDropEventArgs> onDragInfo)
        {
            if (element == null)
            {
                return;
            }

            if (subscribe)
            {
                if (onDragQuery != null)
                {
                    Telerik.Windows.Controls.DragDrop.RadDragAndDropManager.AddDragQueryHandler(element, onDragQuery);
                }

                if (onDragInfo != null)
                {
                    Telerik.Windows.Controls.DragDrop.RadDragAndDropManager.AddDragInfoHandler(element, onDragInfo);
                }
            }
            else
            {
                if (onDragQuery != null)
                {
                    Telerik.Windows.Controls.DragDrop.RadDragAndDropManager.RemoveDragQueryHandler(element, onDragQuery);
                }

                if (onDragInfo != null)
                {
                    Telerik.Windows.Controls.DragDrop.RadDragAndDropManager.RemoveDragInfoHandler(element, onDragInfo);
                }
            }
        }

        /// <summary>
        /// Reads color as 0xRRGGBB and returns an opaque colour. For example, 0x12345678 keeps
        /// 0x345678, giving R 0x34, G 0x56, B 0x78 and A 255.
        /// </summary>
        public static Color ConvertToColor(int color)
        {
            color = color & 0x00FFFFFF; // remove any alpha channel set
            byte red = (byte)((color & 0x00FF0000) >> 16);
            byte green = (byte)((color & 0x0000FF00) >> 8);
            byte blue = (byte)((color & 0x000000FF) >> 0);

            return Color.FromArgb(255, red, green, blue);
        }

        /// <summary>
        /// Inverse of ConvertToColor for the RGB bytes, with alpha dropped: R 0x34, G 0x56, B 0x78
        /// gives 0x345678.
        /// </summary>
        public static int ConvertFromColor(Color color)
        {
            return (color.R << 16) | (color.G << 8) | (color.B);
        }

        /// <summary>
        /// Starts at the event's original source and climbs visual parents, returning the first
        /// element of type T, including the source itself. Returns null when the source is not a
        /// DependencyObject or no ancestor matches.
        /// </summary>
        public static T GetItemFromEvent<T>(RoutedEventArgs e)
            where T : class
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            RadRoutedEventArgs args = e as RadRoutedEventArgs;
            DependencyObject child = ((args != null ? args.OriginalSource : e.OriginalSource) as DependencyObject);

            if (child == null)
            {
                return null;
            }

            do
            {
                T typed = child as T;
                if (typed != null)
                {
                    return typed;
                }

                child = VisualTreeHelper.GetParent(child);
            } while (child != null);

            return null;
        }

        public static void UpdateColumnHeaderForGmt(GridViewColumn column, bool displayLocalTime)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            // The header is handled in its string form, and the suffix is added or removed only
            // when needed, so repeated calls change nothing more. For example, "Time" becomes
            // "Time (GMT)" when local time is off and turns back when it is on.
            string text = column.Header.ToString();

            bool hasGmt = text.EndsWith(GmtSuffix);

            if (displayLocalTime)
            {
                if (hasGmt)
                {
                    // remove GMT
                    column.Header = text.Substring(0, text.Length - GmtSuffix.Length);
                }
            }
            else
            {
                if (!hasGmt)
                {
                    // add GMT
                    column.Header = text + GmtSuffix;
                }
            }
        }

        /// <summary>
        /// Registers a new attached property, named attachedPropertyName or else "AttachedTo" plus
        /// propertyName and owned by owner's type. It then binds that property one-way to the
        /// element's property, so callback runs when that property changes. WPF rejects a second
        /// registration of the same name for the same owner type, so repeated calls for one owner
        /// need distinct names.
        /// </summary>
        public static DependencyProperty SubscribeToChange<TPropertyType>(this FrameworkElement element,
            string propertyName, DependencyObject owner, PropertyChangedCallback callback, string attachedPropertyName = null)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            DependencyProperty property =
                DependencyProperty.RegisterAttached(attachedPropertyName ?? "AttachedTo" + propertyName,
                    typeof(TPropertyType), owner.GetType(), new PropertyMetadata(callback));

            element.SetBinding(
                property,
                new System.Windows.Data.Binding(propertyName) { Source = element, Mode = System.Windows.Data.BindingMode.OneWay });

            return property;
        }

        /// <summary>
        /// Wraps text in an XHTML 1.0 Transitional page that declares UTF-8. The text is inserted
        /// as-is, so it must already be HTML.
        /// </summary>
        public static string WrapHtml(string text)
        {
            return
                "<!DOCTYPE html PUBLIC \" -//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>" +
                text + "</body></html>";
        }

        /// <summary>
        /// Sets Language from the current culture's name, so bindings under the element format
        /// numbers and dates by that culture rather than by the WPF default.
        /// </summary>
        public static void SetDefaultLanguage(this FrameworkElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }
    }
}
