/*
 * Keeps one ready-made PropertyChangedEventArgs per bound property name, each built with nameof on
 * the field itself, so the text an event carries is exactly the field's name. A field name
 * therefore has to match the property it reports letter for letter, or listeners bound to that
 * property never hear of the change.
 */
using System.ComponentModel;

namespace Fusion.MobileHealthFund.Core.Models
{
    /// <summary>
    /// Change event args for the bound model properties, made once and reused by
    /// BaseModel.FirePropertyChanged.
    /// </summary>
    internal static class MemberName
    {
        /// <summary>
        /// Inside this class nameof yields the field's own simple name, so this raises
        /// "ActionLabel". Renaming the field renames the event, so the model property has to be
        /// renamed with it.
        /// </summary>
        internal static readonly PropertyChangedEventArgs ActionLabel = new PropertyChangedEventArgs(nameof(ActionLabel));
        internal static readonly PropertyChangedEventArgs ActionUrl = new PropertyChangedEventArgs(nameof(ActionUrl));
        /// <summary>
        /// Every model that raises a change shares the same object, which holds no sender or value
        /// of its own. PropertyName is read-only in the library, so a handler cannot alter it for
        /// the other listeners.
        /// </summary>
        internal static readonly PropertyChangedEventArgs Color = new PropertyChangedEventArgs(nameof(Color));
        internal static readonly PropertyChangedEventArgs Dismissed = new PropertyChangedEventArgs(nameof(Dismissed));
        internal static readonly PropertyChangedEventArgs FeedbackDescription = new PropertyChangedEventArgs(nameof(FeedbackDescription));
        internal static readonly PropertyChangedEventArgs FeedbackEnabled = new PropertyChangedEventArgs(nameof(FeedbackEnabled));
        internal static readonly PropertyChangedEventArgs HasNotification = new PropertyChangedEventArgs(nameof(HasNotification));
        internal static readonly PropertyChangedEventArgs HasSubMenu = new PropertyChangedEventArgs(nameof(HasSubMenu));
        internal static readonly PropertyChangedEventArgs Icon = new PropertyChangedEventArgs(nameof(Icon));
        internal static readonly PropertyChangedEventArgs ImageUrl = new PropertyChangedEventArgs(nameof(ImageUrl));
        internal static readonly PropertyChangedEventArgs InformationalMessage = new PropertyChangedEventArgs(nameof(InformationalMessage));
        internal static readonly PropertyChangedEventArgs IsEnabled = new PropertyChangedEventArgs(nameof(IsEnabled));
        internal static readonly PropertyChangedEventArgs IsLoading = new PropertyChangedEventArgs(nameof(IsLoading));
        internal static readonly PropertyChangedEventArgs IsOpen = new PropertyChangedEventArgs(nameof(IsOpen));
        internal static readonly PropertyChangedEventArgs IsVisible = new PropertyChangedEventArgs(nameof(IsVisible));
        internal static readonly PropertyChangedEventArgs MenuFunction = new PropertyChangedEventArgs(nameof(MenuFunction));
        internal static readonly PropertyChangedEventArgs MenuItems = new PropertyChangedEventArgs(nameof(MenuItems));
        internal static readonly PropertyChangedEventArgs NegativeFeedbackLabel = new PropertyChangedEventArgs(nameof(NegativeFeedbackLabel));
        internal static readonly PropertyChangedEventArgs NotificationId = new PropertyChangedEventArgs(nameof(NotificationId));
        /// <summary>
        /// The same pattern holds for every field here: the event text is the field name, so
        /// "Order" is raised for a property called Order.
        /// </summary>
        internal static readonly PropertyChangedEventArgs Order = new PropertyChangedEventArgs(nameof(Order));
        internal static readonly PropertyChangedEventArgs PositiveFeedbackLabel = new PropertyChangedEventArgs(nameof(PositiveFeedbackLabel));
        internal static readonly PropertyChangedEventArgs PrimaryAction = new PropertyChangedEventArgs(nameof(PrimaryAction));
        internal static readonly PropertyChangedEventArgs PrimaryActionLabel = new PropertyChangedEventArgs(nameof(PrimaryActionLabel));
        internal static readonly PropertyChangedEventArgs PrimaryActionUrl = new PropertyChangedEventArgs(nameof(PrimaryActionUrl));
        internal static readonly PropertyChangedEventArgs Reaction = new PropertyChangedEventArgs(nameof(Reaction));
        internal static readonly PropertyChangedEventArgs Read = new PropertyChangedEventArgs(nameof(Read));
        internal static readonly PropertyChangedEventArgs SecondaryAction = new PropertyChangedEventArgs(nameof(SecondaryAction));
        internal static readonly PropertyChangedEventArgs SecondaryActionLabel = new PropertyChangedEventArgs(nameof(SecondaryActionLabel));
        internal static readonly PropertyChangedEventArgs SecondaryActionUrl = new PropertyChangedEventArgs(nameof(SecondaryActionUrl));
        internal static readonly PropertyChangedEventArgs ShouldCloseMenu = new PropertyChangedEventArgs(nameof(ShouldCloseMenu));
        internal static readonly PropertyChangedEventArgs Summary = new PropertyChangedEventArgs(nameof(Summary));
        internal static readonly PropertyChangedEventArgs Text = new PropertyChangedEventArgs(nameof(Text));
        internal static readonly PropertyChangedEventArgs TextColor = new PropertyChangedEventArgs(nameof(TextColor));
        internal static readonly PropertyChangedEventArgs Title = new PropertyChangedEventArgs(nameof(Title));
        /// <summary>
        /// nameof gives only the plain identifier, so the text here is "Type", whatever type the
        /// name could also refer to elsewhere.
        /// </summary>
        internal static readonly PropertyChangedEventArgs Type = new PropertyChangedEventArgs(nameof(Type));
        /// <summary>
        /// The fields are kept in alphabetical order. A new property that should use a shared args
        /// object gets its own field, built the same way, with a name spelled exactly like the
        /// property.
        /// </summary>
        internal static readonly PropertyChangedEventArgs ViewModelType = new PropertyChangedEventArgs(nameof(ViewModelType));
    }
}
