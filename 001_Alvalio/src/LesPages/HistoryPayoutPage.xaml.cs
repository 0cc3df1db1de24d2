/*
 * Displays payout history: when the page appears, inside a network-checked callback, it fetches
 * every payout from the payout service, keeps them, then sorts them by processing time and binds
 * the sorted copy to the list view while toggling an empty-state label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.Controls;
using Alvalio.Models;
using Alvalio.Services;

namespace Alvalio.LesPages
{
    public partial class HistoryPayoutPage : ContentPage
    {
        private readonly PayoutService _payoutService;

        public ObservableCollection<PayoutHistoryDto> Transactions { get; set; }
            = new ObservableCollection<PayoutHistoryDto>();

        /// <summary>
        /// Holds the fetched list in service order so ApplyFilters can re-sort it without fetching
        /// again.
        /// </summary>
        private List<PayoutHistoryDto> _allTransactions = new();
        /// <summary>
        /// True puts the latest ProcessedAt first; false puts the earliest first.
        /// </summary>
        private bool _sortDescending = true;

        public HistoryPayoutPage()
        {
            InitializeComponent();
            _payoutService = new PayoutService();
           
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            await ConnectivityService.ExecuteWithNetworkCheckAsync(async () =>
            {
                base.OnAppearing();

                 LoadTransactionsAsync();
            });
        }

        private async void LoadTransactionsAsync()
        {
             _allTransactions = await _payoutService.GetHistoryPayoutsAsync();
            // Runs after the await, so the list view fills only once the service has returned.
            ApplyFilters();
        }

        private void ApplyFilters()
        {
            // 🔹 Trier les transactions
            var filtered = _sortDescending
                ? _allTransactions.OrderByDescending(t => t.ProcessedAt)
                : _allTransactions.OrderBy(t => t.ProcessedAt);

            var list = filtered.ToList();
            TransactionsListView.ItemsSource = list;
            // With zero payouts, Count is 0 and the label shows in place of the list.
            EmptyMessageLabel.IsVisible = list.Count == 0;
        }
    }
}
