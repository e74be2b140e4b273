/*
 * Runs catalogue view models, and one view, against a reference catalogue database. The database
 * is built from the data tool's staging files and copied into a temporary HOME. The assembly
 * attribute makes the Avalonia headless tests start the program's App. The "HOME" collection keeps
 * classes that change HOME from running at the same time. View models load asynchronously, so each
 * test polls with Until before asserting.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using BanknoteDesk.App.Bootstrap;
using BanknoteDesk.App.Services;
using BanknoteDesk.App.ViewModels;
using BanknoteDesk.App.Views;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Data;
using BanknoteDesk.DataBuilder;
using BanknoteDesk.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(BanknoteDesk.Tests.ScreensCatalogue.HeadlessApp))]

namespace BanknoteDesk.Tests.ScreensCatalogue;

/// <summary>The program's own App (styles, view locator) on Avalonia's headless platform, for view tests.</summary>
public static class HeadlessApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<BanknoteDesk.App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>The catalogue, sheet, editor and wishlist view models over the reference catalogue, as the program builds them.</summary>
[Collection("HOME")]
public sealed class CatalogueScreensTests : IDisposable
{
    private readonly string _home = Directory.CreateTempSubdirectory("bd-screens9-").FullName;
    /// <summary>
    /// The previous HOME is kept for Dispose to restore, since environment variables are shared by
    /// the whole process.
    /// </summary>
    private readonly string? _oldHome = Environment.GetEnvironmentVariable("HOME");
    private readonly IServiceProvider _sp;

    public CatalogueScreensTests()
    {
        // HOME is changed before AppPaths is created and before ServiceConfiguration.Build runs.
        Environment.SetEnvironmentVariable("HOME", _home);
        // The reference catalogue built from the tool's own staging files, in the place the program reads.
        var dist = Path.Combine(_home, "dist");
        ReferenceBuilder.Build(Path.Combine(Root(), "tools", "BanknoteDesk.DataBuilder", "data"), dist);
        var paths = new AppPaths();
        paths.EnsureDirectories();
        // The built database is copied to the catalogue path only after EnsureDirectories has
        // created its folders.
        File.Copy(Path.Combine(dist, ReferenceBuilder.DatabaseName), paths.CatalogDatabase);
        _sp = ServiceConfiguration.Build();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        // Clearing the SQLite pools closes pooled connections still open on database files in the
        // temporary folder.
        SqliteConnection.ClearAllPools();
    }

    private static async Task Until(Func<bool> done)
    {
        // Polls up to 200 times at 25 ms, about five seconds, then asserts once more, so a
        // condition still false fails the test.
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(25);
        Assert.True(done());
    }

    private Guid TypeId(string title)
    {
        // A context taken from the provider, used once and disposed; Single throws if the title is
        // absent or appears twice.
        using var catalog = _sp.GetRequiredService<CatalogDbContext>();
        return catalog.BanknoteTypes.Single(t => t.Title == title).Id;
    }

    [Fact]
    public async Task Catalogue_filters_by_country_and_searches_a_word()
    {
        var vm = _sp.GetRequiredService<CatalogueViewModel>();
        // Waiting for more than one item and country option lets the first asynchronous load
        // finish before the filter changes.
        await Until(() => vm.Items.Count > 1 && vm.CountryOptions.Count > 1);

        vm.SelectedCountryOption = vm.CountryOptions.Single(o => o.Name == "Suisse");
        // The chosen country has a single type in the reference data, so the list drops to one
        // card.
        await Until(() => vm.Items.Count == 1);
        Assert.Equal("10 francs Le Corbusier", vm.Items[0].DisplayTitle);

        vm.Query = "curie";
        await Until(() => vm.Items.Count == 1 && vm.Items[0].DisplayTitle == "500 francs Pierre et Marie Curie");
        var wished = vm.Items[0];
        await vm.ToggleWishlistAsync(wished);
        Assert.True(wished.IsWanted);
        // The reloaded list shows the wish too.
        vm.Query = "marie curie";
        // The query change reloads the list, and waiting for a new instance proves the wish comes
        // from the reload and not from the card toggled above.
        await Until(() => vm.Items.Count == 1 && !ReferenceEquals(vm.Items[0], wished));
        Assert.True(vm.Items[0].IsWanted);

        // A word that matches nothing leaves an empty page, without paging.
        vm.Query = "xylophone";
        // Waiting on IsBusy as well makes sure the empty list is the finished search and not a
        // load still running.
        await Until(() => vm.Items.Count == 0 && !vm.IsBusy);
        Assert.False(vm.CanNext);
    }

    [Fact]
    public async Task Edited_sheet_shows_the_override_and_the_wishlist_lists_it_until_removed()
    {
        var id = TypeId("5 nouveaux francs Victor Hugo");
        var edit = CoinTypeEditViewModel.Create(_sp, id);
        // HasReverseImage turning true shows that the editor has loaded the type, reverse picture
        // included, so RemoveReverse has something to clear.
        await Until(() => edit.HasReverseImage);
        edit.Title = "5 NF Victor Hugo";
        Assert.Equal("141", edit.ReferencePrimary);
        edit.ReferencePrimary = "141 bis";
        edit.RemoveReverseCommand.Execute(null);
        // Saving navigates to the type's sheet, which the next lines read from
        // NavigationService.Current.
        await edit.SaveCommand.ExecuteAsync(null);

        var navigation = _sp.GetRequiredService<NavigationService>();
        var sheet = Assert.IsType<CoinTypeDetailViewModel>(navigation.Current);
        await Until(() => !sheet.IsLoading);
        // The sheet title joins the edited title, the denomination and the country.
        Assert.Equal("5 NF Victor Hugo — 5 nouveaux francs, France", sheet.Title);
        Assert.Equal((true, false, "141 bis"), (sheet.HasImage, sheet.HasReverse, Assert.Single(sheet.References).ReferenceNumber));

        await sheet.AddToFavoritesCommand.ExecuteAsync(null);
        var wishlist = _sp.GetRequiredService<WishlistViewModel>();
        await Until(() => wishlist.Items.Count == 1);
        Assert.Equal("5 NF Victor Hugo", wishlist.Items[0].DisplayTitle);
        wishlist.OpenCommand.Execute(wishlist.Items[0]);
        // Opening from the wishlist navigates to a new sheet instance instead of the one already
        // shown.
        Assert.NotSame(sheet, Assert.IsType<CoinTypeDetailViewModel>(navigation.Current));

        await wishlist.RemoveCommand.ExecuteAsync(wishlist.Items[0]);
        Assert.True(wishlist.IsEmpty);
        // The wish is gone from the wishlist service itself, not only from the list shown.
        Assert.Empty(await _sp.GetRequiredService<IWishlistService>().GetWantedIdsAsync());
    }

    /// <summary>The card's heart and delete clicks are marked handled in the view, so they do not also open the card.</summary>
    [AvaloniaFact]
    public async Task Catalogue_card_heart_wishes_without_opening_the_card_which_a_card_click_opens()
    {
        var vm = _sp.GetRequiredService<CatalogueViewModel>();
        var window = new Window { Content = new CatalogueView { DataContext = vm } };
        window.Show();
        await Until(() => vm.Items.Count > 1 && !vm.IsBusy);
        // UpdateLayout realises the item templates so the buttons exist in the visual tree before
        // it is searched.
        window.UpdateLayout();

        // The first heart found belongs to the first card, and its DataContext is that card's list
        // item.
        var heart = window.GetVisualDescendants().OfType<Button>().First(b => Equals(b.Content, "♥"));
        var item = (CoinTypeListItem)heart.DataContext!;
        heart.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Until(() => item.IsWanted);
        Assert.False(vm.DetailVisible);

        // The heart's nearest Button ancestor is the card itself, so raising Click there is a
        // click on the card.
        heart.FindAncestorOfType<Button>()!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Until(() => vm.DetailVisible);
    }

    private static string Root([CallerFilePath] string file = "")
    {
        // Walks up from the folder of the calling source file, known at compile time through
        // CallerFilePath, to the first folder holding the solution file.
        var dir = new DirectoryInfo(Path.GetDirectoryName(file)!);
        while (!File.Exists(Path.Combine(dir.FullName, "BanknoteDesk.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }
}
