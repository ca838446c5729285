/*
 * Contract for a change-notifying property that reports unsaved changes and can save onto or reset
 * to a default.
 */
using System.ComponentModel;

namespace EvsaTo
{
    internal interface IResettableProperty : INotifyPropertyChanged
    {
        string PropertyName { get; }

        bool UnsavedChanges { get; }

        void SaveResettableOntoDefault();

        void ResetResettableToDefault();
    }
}
