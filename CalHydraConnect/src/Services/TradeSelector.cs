/*
 * Holds the active CalHydra trade in one shared instance. Whenever the trade is set to a different
 * value, it raises PropertyChanged and then ActiveTradeChanged, which carries the old and new
 * trade.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Dendrit.Api.CalHydra;
using CalHydraConnect.Ui.Controls.MainView;

namespace CalHydraConnect.Services
{
    /// <summary>
    /// Singleton to never forget what trade we were on before we did the airlock thing.
    /// </summary>
    internal class TradeSelector : INotifyPropertyChanged
    {
        /// <summary>
        /// Created when the type initializes; the private constructor leaves this as the only
        /// instance the class builds.
        /// </summary>
        public static TradeSelector Instance = new TradeSelector();

        private CalHydraTrade _activeTrade;

        public event EventHandler<CalHydraConnect.Ui.Controls.MainView.TradeChangedEventArgs> ActiveTradeChanged;

        private TradeSelector()
        {
            
        }

        public CalHydraTrade ActiveTrade
        {
            get => _activeTrade;
            set
            {
                // Compares with ==, so assigning the current trade raises no event.
                if (value == _activeTrade)
                {
                    return;
                }
                
                // The old value is captured before the overwrite so the event args can carry both.
                var oldValue = _activeTrade;
                _activeTrade = value;
                OnPropertyChanged();
                ActiveTradeChanged?.Invoke(this, new CalHydraConnect.Ui.Controls.MainView.TradeChangedEventArgs(oldValue, _activeTrade));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Generic helper that stores the value and raises PropertyChanged only when
        /// EqualityComparer's default reports a difference, returning whether it did.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
