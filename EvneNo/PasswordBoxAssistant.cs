/*
 * Attached properties that keep a PasswordBox's Password in step with a bindable BoundPassword
 * string. Setting BindPassword hooks PasswordChanged, which copies each edit into BoundPassword,
 * and a change to BoundPassword made from outside is written back into the box. A private per-box
 * UpdatingPassword flag marks the box-to-property direction so that the property-to-box path does
 * not echo the same value back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvneNo
{
    public static class PasswordBoxAssistant
    {
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant),
                new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword",
            typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// Private per-box re-entry flag that only this class reads or writes.
        /// </summary>
        private static readonly DependencyProperty updatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword",
                typeof(bool), typeof(PasswordBoxAssistant));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;

            // Acts only on PasswordBoxes whose BindPassword is already true, so a BoundPassword
            // value set before BindPassword is not pushed into the box.
            if (box == null || !GetBindPassword(d))
            {
                return;
            }

            // The handler is unhooked while Password is set so the write does not run
            // HandlePasswordChanged and bounce the value back; hooking it again afterwards leaves
            // it subscribed.
            box.PasswordChanged -= HandlePasswordChanged;

            string newPassword = (string)e.NewValue;

            // This is true only while HandlePasswordChanged is pushing the box's own text, and in
            // that case the box already holds the value.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;
            if (box == null)
            {
                return;
            }

            bool wasBound = (bool)e.OldValue;
            bool needToBind = (bool)e.NewValue;

            // Old and new values drive the change: true to false unhooks, false to true hooks, so
            // the handler is not added twice.
            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;

            // The flag brackets the set so that the resulting OnBoundPasswordChanged call skips
            // writing Password back into the box.
            SetUpdatingPassword(box, true);
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dependencyObject, bool value)
        {
            if (dependencyObject == null)
            {
                throw new ArgumentNullException(nameof(dependencyObject));
            }

            dependencyObject.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                throw new ArgumentNullException(nameof(dependencyObject));
            }

            return (bool)dependencyObject.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                throw new ArgumentNullException(nameof(dependencyObject));
            }

            return (string)dependencyObject.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dependencyObject, string value)
        {
            if (dependencyObject == null)
            {
                throw new ArgumentNullException(nameof(dependencyObject));
            }

            dependencyObject.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(updatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(updatingPassword, value);
        }
    }
}
