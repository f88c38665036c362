/*
 * The org chart editor's mouse gestures and its close confirmation are handled here and forwarded
 * to the OrganigrammeEditorViewModel taken from DataContext. Dragging a card selects its node at
 * the start and then moves the node on each delta. Ctrl plus the wheel zooms by a fixed step. The
 * fit button passes ZoneCanevas's viewport size. A card's plus button opens a menu of two commands
 * bound to that node. Closing with unsaved changes asks whether to save first.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using LanbeLia.Desktop.ViewModels;

namespace LanbeLia.Desktop.Views;

/// <summary>
/// Éditeur d'organigramme. Les actions passent par
/// <see cref="OrganigrammeEditorViewModel"/> ; le code-behind ne fait que
/// câbler les gestes UI (glisser des cartes, molette + Ctrl, ajustement,
/// menu contextuel d'une carte) et la confirmation de fermeture.
/// L'interface est en français.
/// </summary>
public partial class OrganigrammeWindow : Window
{
    /// <summary>Pas de zoom appliqué par cran de molette (ctrl + mouvement).</summary>
    private const double PasZoomMolette = 0.1;

    public OrganigrammeWindow()
    {
        InitializeComponent();
        Closing += SurFermeture;
    }

    /// <summary>
    /// This is null when DataContext is not an editor view-model, and the handlers that rely on it
    /// then do nothing.
    /// </summary>
    private OrganigrammeEditorViewModel? Vm => DataContext as OrganigrammeEditorViewModel;

    // ---------------- gestes sur les cartes ----------------

    private void Carte_DragStarted(object sender, DragStartedEventArgs e)
    {
        // A card's DataContext is its node, and senders without one are ignored.
        if (sender is FrameworkElement element
            && element.DataContext is NoeudOrganigrammeViewModel noeud)
        {
            Vm?.Selectionner(noeud);
        }
    }

    private void Carte_DragDelta(object sender, DragDeltaEventArgs e)
    {
        if (sender is FrameworkElement element
            && element.DataContext is NoeudOrganigrammeViewModel noeud)
        {
            // This moves the node by the change reported for this event. Selection was already
            // made when the drag started.
            noeud.DeplacerDe(e.HorizontalChange, e.VerticalChange);
        }
    }

    private void Canevas_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Without Ctrl the event stays unhandled, so it continues to the canvas's default wheel
        // handling.
        if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Vm is not { } vm)
        {
            return;
        }

        // Only the sign of Delta counts. A notch of 120 zooms in by 0.1, a delta of -240 zooms out
        // by 0.1, and a delta of 0 also zooms out.
        vm.ZoomerDe(e.Delta > 0 ? PasZoomMolette : -PasZoomMolette);
        // Marking the event handled stops the same wheel turn from also scrolling the canvas.
        e.Handled = true;
    }

    private void Ajuster_Click(object sender, RoutedEventArgs e)
    {
        // The visible area of ZoneCanevas is passed as the target size for the fit.
        Vm?.AjusterA(ZoneCanevas.ViewportWidth, ZoneCanevas.ViewportHeight);
    }

    // ---------------- menu contextuel d'une carte ----------------

    private void PlusCarte_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement element
            || element.DataContext is not NoeudOrganigrammeViewModel noeud
            || Vm is not { } vm)
        {
            return;
        }

        // Selecting first ties the current selection to the card the menu acts on.
        vm.Selectionner(noeud);

        // A fresh menu is built on every click, and each item sends this card's node as its
        // command parameter.
        ContextMenu menu = new();
        menu.Items.Add(new MenuItem
        {
            Header = "Ajouter un poste",
            Command = vm.AjouterPosteSurCarteCommand,
            CommandParameter = noeud,
        });
        menu.Items.Add(new MenuItem
        {
            Header = "Ajouter une sous-structure",
            Command = vm.AjouterSousStructureSurCarteCommand,
            CommandParameter = noeud,
        });

        // Anchoring to the clicked element places the menu at the card. Setting IsOpen shows it
        // directly.
        menu.PlacementTarget = element;
        menu.IsOpen = true;
    }

    // ---------------- confirmation de fermeture ----------------

    private void SurFermeture(object? sender, CancelEventArgs e)
    {
        // Without a view-model, or with nothing modified, the window closes without asking.
        if (Vm is null || !Vm.EstModifie)
        {
            return;
        }

        MessageBoxResult choix = MessageBox.Show(
            this,
            "Enregistrer les modifications de l'organigramme avant de fermer ?",
            "Organigramme",
            MessageBoxButton.YesNoCancel,
            MessageBoxImage.Question);

        // Cancel keeps the window open, and so does Yes when EnregistrerAvantFermeture returns
        // false. No closes and drops the changes.
        if (choix == MessageBoxResult.Cancel
            || (choix == MessageBoxResult.Yes && !Vm.EnregistrerAvantFermeture()))
        {
            e.Cancel = true;
        }
    }
}
