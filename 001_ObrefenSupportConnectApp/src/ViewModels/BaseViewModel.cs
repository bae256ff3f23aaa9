/*
 * Provides shared bindable state for view models: a busy flag, a title, and a data store looked up
 * on each read. The properties write through SetProperty, which ignores equal values and otherwise
 * stores the value, runs an optional callback, then raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Helpers;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Services;
using Obrefen.Support.ConnectApp.Models;

namespace Obrefen.Support.ConnectApp.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {      
        /// <summary>
        /// When no store is registered, every read builds a new MockDataStore instance.
        /// </summary>
        public IDataStore<Item> DataStore => DependencyService.Get<IDataStore<Item>>() ?? new MockDataStore();
        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        protected bool SetProperty<T>(ref T backingStore, T value,
            Action onChanged = null,
            [CallerMemberName] string propertyName = "")
        {
            // An equal value returns false and raises no event. The callback runs before
            // PropertyChanged, and CallerMemberName supplies the name, so the Title setter raises
            // "Title".
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the handler to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
