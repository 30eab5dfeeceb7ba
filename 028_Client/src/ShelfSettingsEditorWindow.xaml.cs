/*
 * Editor dialog that follows its DataContext. When the context becomes a
 * ShelfFullnessEditorViewModel, the window subscribes to SettingsValidated and loads that view
 * model's zone editor state and channel into the zone editor. It also binds the editor's selected
 * zone index and shelves two-way to the view model. A validation event closes the dialog with a
 * true result, and Dispose releases the editor's viewers and unsubscribes.
 */
using System;
using System.Windows;
using System.Windows.Data;

internal partial class ShelfSettingsEditorWindow : Window, IDisposable
{
	private ShelfFullnessEditorViewModel _viewModel;

	public ShelfSettingsEditorWindow() {
		InitializeComponent();
		DataContextChanged += OnDataContextChanged;
	}

	public void Dispose() {
		zoneEditor.ReleaseViewers();
		if (_viewModel is null) return;
		_viewModel.SettingsValidated -= OnSettingsValidated;
	}

	private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
		// The old view model is unsubscribed first, so once it is replaced it can no longer close
		// this window.
		if (_viewModel != null)
			_viewModel.SettingsValidated -= OnSettingsValidated;
		_viewModel = e.NewValue as ShelfFullnessEditorViewModel;
		if (_viewModel is null) return;
		AttachViewModel();
	}

	private void AttachViewModel() {
		_viewModel.SettingsValidated += OnSettingsValidated;
		zoneEditor.LoadChannel(_viewModel.ShelfZoneEditorVm,
			_viewModel.ChannelId);
		BindZoneEditor();
	}

	private void OnSettingsValidated(
	) {
		// Setting DialogResult closes a window opened with ShowDialog and makes that call return
		// true.
		DialogResult = true;
	}

	private void BindZoneEditor() {
		// The bindings name the view model as their Source instead of relying on DataContext, so
		// each context change rebuilds them through AttachViewModel.
		var binding = new Binding {
			Path = new PropertyPath("SelectedZoneIndex"),
			Mode = BindingMode.TwoWay,
			Source = _viewModel
		};
		zoneEditor.SetBinding(ShelfZoneEditor.SelectedZoneIndexProperty, binding);
		var binding2 = new Binding {
			Path = new PropertyPath("Shelves"),
			Mode = BindingMode.TwoWay,
			Source = _viewModel
		};
		zoneEditor.SetBinding(ShelfZoneEditor.ShelvesProperty, binding2);
	}
}
