using Microsoft.Maui.Controls;
using Android.Content;
using Android.Net;
using System;

namespace Alvalio.LesPages;

public partial class PaymentPage : ContentPage
{
    private string _returnUrl = "alvalio://merci";

    public PaymentPage(string paymentUrl)
    {
        InitializeComponent();
        PaymentWebView.Source = paymentUrl;
    }

    private async void OnNavigated(object sender, WebNavigatedEventArgs e)
    {
        // 📱 1. Interception Wave
        if (e.Url.StartsWith("wave://", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                // Removing the capture prefix leaves the rest of the link to be parsed as the URI
                // that Android opens.
                var waveUri = Android.Net.Uri.Parse(e.Url.Replace("wave://capture/", ""));
                var intent = new Intent(Intent.ActionView, waveUri);
                // NewTask is required because the activity is started from the application
                // context, not from an activity.
                intent.AddFlags(ActivityFlags.NewTask);

                Android.App.Application.Context.StartActivity(intent);
                return;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erreur", "Impossible d'ouvrir l'application Wave : " + ex.Message, "OK");
            }
        }

        // 🎯 2. Détection de la redirection de retour
        if (e.Url.StartsWith(_returnUrl, StringComparison.OrdinalIgnoreCase))
        {
            await DisplayAlert("Merci", "Le paiement a été effectué avec succès.", "OK");

            // 👉 on remplace la page (pas besoin d'empiler les pages WebView)
            await Shell.Current.GoToAsync("//purchasedbookpage");
        }
    }
}
