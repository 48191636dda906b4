using System.Windows;
using System.Windows.Controls;

namespace TelbeTia
{
    /// <summary>
    /// Attached properties that let a PasswordBox take part in data binding: BindPassword turns the
    /// link on, BoundPassword holds the bindable text, and UpdatingPassword suppresses the
    /// write-back while the box itself is the source of the change.
    /// </summary>
    public static class PasswordBoxAssistant
    {
//=======================================================================================================================
//NAME          : BoundPassword
//DESCRIPTION   : BoundPassword DependencyProperty
//PARAMETERS    : none
//CALLED BY     : N/A
//RETURNS       : none
//=======================================================================================================================
        public static readonly DependencyProperty BoundPassword
                       = DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

//=======================================================================================================================
//NAME          : BindPassword
//DESCRIPTION   : BindPassword DependencyProperty
//PARAMETERS    : none
//CALLED BY     : N/A
//RETURNS       : none
//=======================================================================================================================
        public static readonly DependencyProperty BindPassword =
            DependencyProperty.RegisterAttached("BindPassword", typeof(bool),
            typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

//=======================================================================================================================
//NAME          : UpdatingPassword
//DESCRIPTION   : UpdatingPassword DependencyProperty
//PARAMETERS    : none
//CALLED BY     : N/A
//RETURNS       : none
//=======================================================================================================================
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool),
            typeof(PasswordBoxAssistant), new PropertyMetadata(false));

//=======================================================================================================================
//NAME          : OnBoundPasswordChanged
//DESCRIPTION   : Executed when the BoundPassword value is changed
//PARAMETERS    : DependencyObject              (I)
//                DependencyPropertyChangedEventArgs  (I)
//CALLED BY     : N/A
//RETURNS       : none
//=======================================================================================================================
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Called for every change of BoundPassword, including changes that
            // HandlePasswordChanged makes itself.
            PasswordBox box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (box == null || !GetBindPassword(d))
            {
                // When BindPassword is false, a change to BoundPassword is never copied into the
                // box.
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            box.PasswordChanged -= HandlePasswordChanged;

            // Setting box.Password would raise PasswordChanged, so the handler is detached first
            // and attached again afterwards.
            string newPassword = (string)e.NewValue;

            // When the change came from the box, the box already holds this text. Writing it back
            // would reset the caret position.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }
            // This also attaches the handler when a binding value arrives before BindPassword was
            // applied. The handler was removed above, so it is never attached twice.
            box.PasswordChanged += HandlePasswordChanged;
        }

//=======================================================================================================================
//NAME          : OnBindPasswordChanged
//DESCRIPTION   : Connect or disconnect the password changed event handler from the PasswordBox
//PARAMETERS    : DependencyObject                  (I)
//                DependencyPropertyChangedEventArgs  (I)
//CALLED BY     : N/A
//RETURNS       : none
//=======================================================================================================================
        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event

            PasswordBox box = dp as PasswordBox;

            // Only a PasswordBox is handled; on any other element the property is stored but has
            // no effect.
            if (box == null)
            {
                return;
            }
            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);

            // Detaching before attaching keeps at most one handler subscription for each box when
            // BindPassword is set repeatedly.
            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

//=======================================================================================================================
//NAME          : HandlePasswordChanged
//DESCRIPTION   : Event handler for the PasswordChanged event
//PARAMETERS    : object                   (I)
//                RoutedEventArgs          (I)
//CALLED BY     : N/A
//RETURNS       : none
//=======================================================================================================================
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            // Only attached to PasswordBox instances, so sender is always a PasswordBox here.
            PasswordBox box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            // The flag is cleared after SetBoundPassword returns, so it is true only while
            // OnBoundPasswordChanged runs for this change.
            SetUpdatingPassword(box, false);
        }

//=======================================================================================================================
//NAME          : SetBindPassword
//DESCRIPTION   : Set the BindPassword to the dependency Propery value
//PARAMETERS    : DependencyObject      (I)
//                bool                  (I)
//CALLED BY     : N/A
//RETURNS       : none
//=======================================================================================================================
        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

//=======================================================================================================================
//NAME          : GetBindPassword
//DESCRIPTION   : Get the Bind Password from the dependency Propery value
//PARAMETERS    : DependencyObject      (I)
//CALLED BY     : N/A
//RETURNS       : bool
//=======================================================================================================================
        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

//=======================================================================================================================
//NAME          : GetBoundPassword
//DESCRIPTION   : Get the password property
//PARAMETERS    : DependencyObject      (I)
//CALLED BY     : N/A
//RETURNS       : string                (O)
//=======================================================================================================================
        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }
//=======================================================================================================================
//NAME          : SetBoundPassword
//DESCRIPTION   : Set the Bound Password to the dependency Propery value
//PARAMETERS    : DependencyObject      (I)
//                string                (I)
//CALLED BY     : N/A
//RETURNS       : none
//=======================================================================================================================
        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

//=======================================================================================================================
//NAME          : GetUpdatingPassword
//DESCRIPTION   : Check if the Unbound Updating is not updating to the password
//PARAMETERS    : DependencyObject      (I)
//CALLED BY     : N/A
//RETURNS       : bool
//=======================================================================================================================
        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

//=======================================================================================================================
//NAME          : SetUpdatingPassword
//DESCRIPTION   : Set the Unbound Updating to dependency Propery value
//PARAMETERS    : DependencyObject      (I)
//                bool                  (I)
//CALLED BY     : N/A
//RETURNS       : none
//=======================================================================================================================
        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
