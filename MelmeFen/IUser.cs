using System;

namespace MelmeFen
{
    /// <summary>
    /// The signed-in user, as the analysis sees it.
    /// </summary>
    public interface IUser
    {
        event EventHandler DetailsChanged;

        event EventHandler<IsPremiumChangedEventArgs> IsPremiumChanged;

        /// <summary>Null until the user's details are loaded.</summary>
        bool? IsPremium { get; }

        bool HasFeature(string feature);
    }
}
