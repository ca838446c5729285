/*
 * Keeps a value of type T alongside a saved original, so callers can tell whether it has changed,
 * save it as the new original or reset back to it. Every write to the current value goes through
 * SetField. SetField ignores a value equal under the default comparer and otherwise raises
 * PropertyChanged once for each name given at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EvsaTo
{
	internal class ResettableProperty<T> : IResettableProperty, INotifyPropertyChanged
	{
		public ResettableProperty(T startingValue, params string[] propertyNames)
		{
			myPropertyNames.AddRange(propertyNames);
			ValueOriginal = ValueCurrent = startingValue;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		// read-only property name
		public string PropertyName
		{
			get
			{
				// Null when the constructor received no names.
				return myPropertyNames.FirstOrDefault();
			}
		}

		// returns the currently selected value
		public T ValueCurrent
		{
			get
			{
				return myValue;
			}
			set
			{
				SetField(ref myValue, value);
			}
		}

		// returns the default saved value
		public T ValueOriginal
		{
			get;
			private set;
		}

		// value property without type limitation
		public object Value
		{
			get
			{
				return myValue;
			}
		}

		// compares current with default
		public bool UnsavedChanges
		{
			get
			{
				return !EqualityComparer<T>.Default.Equals(ValueCurrent, ValueOriginal);
			}
		}

		// changes the default value to current value
		public void SaveResettableOntoDefault()
		{
			ValueOriginal = ValueCurrent;
			// Raises change events even when the original already matched the current value.
			OnPropertyChanged();
		}

		public void ResetResettableToDefault()
		{
			// Goes through the ValueCurrent setter, so events fire only if the value actually
			// differed.
			ValueCurrent = ValueOriginal;
		}

		protected bool SetField(ref T field, T value)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged();
			return true;
		}

		protected virtual void OnPropertyChanged()
		{
			// With names "A" and "B", subscribers get two events per change; with no names, none.
			foreach (var propertyName in myPropertyNames)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region P R I V A T E

		private T myValue;
		private readonly List<string> myPropertyNames = new List<string>();

		#endregion
	}
}
