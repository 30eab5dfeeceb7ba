/*
 * Holds the list of recognized plates shown in the view, newest first and capped at
 * DisplaySettings.ItemCount. AddItem finds the insert position by DateTime and drops duplicates
 * and items that would fall beyond the cap. It copies the size settings onto the item and, by
 * default, trims the list. IsPlateRecognDisplayed is true only while both the SetViewActive flag
 * and the SetRecognitionEnabled flag are set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GUISDK.Helpers;

internal class PlateRecognitionViewModel : BaseViewModel
{
	#region StateVariables
	private readonly DisplaySettings _setting;
    private bool _isVisualizing;
    private bool _isPlateRecognSettingsOk;
	#endregion StateVariables

	#region Constructors
	public PlateRecognitionViewModel(DisplaySettings setting)
	{
		_setting = setting;
		Items = new ObservableCollection<PlateRecognitionItem>();
	}
	#endregion Constructors

	#region ViewModelProperties

	/// <summary>
	/// Отображает/скрывает элемент
	/// </summary>
	public bool IsPlateRecognDisplayed
	{
		get { return NotifyPropertyGet(() => IsPlateRecognDisplayed); }
		set { NotifyPropertySet(() => IsPlateRecognDisplayed, value); }
	}

	/// <summary>
	/// Информация о распознанных номерах.
	/// </summary>
	public ObservableCollection<PlateRecognitionItem> Items
	{
		get { return NotifyPropertyGet(() => Items); }
		set { NotifyPropertySet(() => Items, value); }
	}
	#endregion ViewModelProperties

	#region PublicMethods

	/// <summary>
	/// Устанавливает viewModel свойства
	/// </summary>
	public void SetViewActive(bool isVisualizing)
	{
		_isVisualizing = isVisualizing;
		IsPlateRecognDisplayed = _isPlateRecognSettingsOk && _isVisualizing;
		// Reapplies the current display settings to items already in the list, so setting changes
		// reach them whenever the view state is set.
		foreach (PlateRecognitionItem item in Items)
		{
			item.ShowAdditionalInfo = _setting.ShowAdditionalInfo;
			item.ItemWidth = _setting.ItemWidth;
			item.ItemHeight = _setting.ItemHeight;
			item.AdditionalInfoWidth = _setting.AdditionalInfoWidth;

		}
	}

	/// <summary>
	/// Добавляет элемент информации о распознанном номере
	/// </summary>
	/// <param name="model">Модель информации о распознанном номере</param>
	/// <param name="isNotify">Если параметр true, то будет осуществлена 
	/// валидация числа отображаемых элементов через метод TrimItems()</param>
	public void AddItem(PlateRecognitionItem model, bool isNotify = true)
	{
		int itemCount = _setting.ItemCount;
		// A cap below 1 means nothing is ever added.
		if (itemCount < 1)
			return;
		int insertIndex = 0;
		// With the newest-first order that AddItem keeps, the index ends one past the last item
		// later than the model. For example, times [10, 8, 5] with a model at 7 give index 2,
		// between 8 and 5.
		for (int i = 0; i < Items.Count; i++)
		{
			if (model.DateTime < Items[i].DateTime)
			{
				insertIndex = i + 1;
			}
		}
		if (insertIndex > itemCount)
			return;
		// An item with the same DateTime and PlateStr as an existing one is ignored.
		if (Items.Any(c => c.DateTime == model.DateTime && c.PlateStr == model.PlateStr))
			return;

	    model.ItemHeight = _setting.ItemHeight;
	    model.ItemWidth = _setting.ItemWidth;
	    model.AdditionalInfoWidth = _setting.AdditionalInfoWidth;
	    model.ShowAdditionalInfo = _setting.ShowAdditionalInfo;

        Items.Insert(insertIndex, model);
		if (isNotify)
			TrimItems();
	}

	/// <summary>
	/// Устанавливает viewModel свойства
	/// </summary>
	public void SetRecognitionEnabled(bool isPlateRecognSettingsOk)
	{
		_isPlateRecognSettingsOk = isPlateRecognSettingsOk;
		IsPlateRecognDisplayed = _isPlateRecognSettingsOk && _isVisualizing;
	}

	/// <summary>
	/// Осуществляет проверку числа отображаемых элементов
	/// </summary>
	public void TrimItems()
	{
		int validItemCount = _setting.ItemCount;
		if (validItemCount > Items.Count)
			return;
		// Removes items from the end, which holds the oldest ones, until the count is at most
		// ItemCount.
		while (Items.Any() && Items.Count > validItemCount)
		{
			Items.RemoveAt(Items.Count - 1);
		}
	}
	#endregion PublicMethods
}
