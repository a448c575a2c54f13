/*
 * Base view model that raises PropertyChanged through SetProperty and holds a page title. Until
 * IsLoaded is true, Title returns the translated "ButtonBack" text instead of the stored title.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrinoVo.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private string title = string.Empty;
        private bool isLoaded = false;

        public string Title
        {
            get
            {
                if (!isLoaded) return Translation.Translation.GetTranslation("ButtonBack");
                return title;
            }
            set => SetProperty(ref title, value);
        }

        public bool IsLoaded
        {
            get => isLoaded;
            // Assigns without an equality check and always raises a change for Title, since the
            // visible title depends on this flag.
            set
            {
                isLoaded = value;
                OnPropertyChanged("Title");
            }
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Returns false and raises nothing when the value equals the stored one; otherwise it
        /// stores the value, runs onChanged, then notifies under the calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", System.Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
