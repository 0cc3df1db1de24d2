namespace Alvalio.ViewModels;

/// <summary>
/// What the add and edit forms share: the busy state, the files picked on the phone, and the way
/// back to the library after a saved change.
/// </summary>
public abstract class BookFilesViewModel : MvvmHelpers.BaseViewModel
{
    private bool _isLoading;

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            SetProperty(ref _isLoading, value);
            OnPropertyChanged(nameof(IsNotLoading));
        }
    }

    public bool IsNotLoading => !IsLoading;

    /// <summary>
    /// The picked file, or null when the user picked none.
    /// </summary>
    protected static async Task<FileResult?> PickFileAsync(string pickerTitle)
    {
        return await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = pickerTitle });
    }

    /// <summary>
    /// The picked file's content; the picker hands over a readable copy at its full path.
    /// </summary>
    protected static Stream? Open(FileResult? file) => file == null ? null : File.OpenRead(file.FullPath);

    /// <summary>
    /// After a saved change: the alert, back to the library, and the library reloaded.
    /// </summary>
    protected static async Task ReturnToLibraryAsync(string message)
    {
        await Shell.Current.DisplayAlert("Succès", message, "OK");
        await Shell.Current.Navigation.PopAsync();
        if (Shell.Current.CurrentPage?.BindingContext is AuthorLibraryViewModel library)
            await library.ReloadBooksAsync();
    }
}
