/*
 * Shows the demo-version dialogs: introductory slides, a feedback questionnaire and a purchase
 * information window. Each method builds its window and shows it modally over the given owner, so
 * the caller blocks until that window is closed.
 */
namespace DordeTec
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Windows;
	using Gardalor;
	using Gardalor.GUI;
	using Gardalor.Server;
	using GUISDK.Controls;
	using Localization;
	using Strings = Localization.Strings;

	/// <summary>
	/// Представляет методы для работы с сообщениями для демо-версии
	/// </summary>
	public class DemoPresenter
	{
		/// <summary>
		/// Отображает слайды
		/// </summary>
		/// <param name="owner">Окно-владелец текущего окна</param>
		public static void ShowSlides(Window owner)
		{
			// A file named slides.forbidden beside the executable turns the slides off entirely.
			var slidesForbiddenFilePath = Path.Combine(
				PlatformInfo.DirectoryWithExeFile, "slides.forbidden");

			if (!File.Exists(slidesForbiddenFilePath))
			{
				// Slides are shown only when the current UI language is Russian (ru-RU); for any
				// other language nothing happens.
				var isRusLanguage = Equals(LocalizationManager.Instance.CurrentLanguage, new CultureInfo("ru-RU"));

				if (isRusLanguage)
				{
					var slideVm = new SlideViewModel();
					var slides = new SlideView
					{
						DataContext = slideVm,
						Owner = owner
					};

					// The view model's Closed event closes the window, which ends ShowDialog.
					slideVm.Closed += () => slides.Close();

					slides.Topmost = true;
					slides.ShowDialog();
				}
			}
		}

		/// <summary>
		/// Отображает анкету отзыва
		/// </summary>
		public static void ShowDemoQuestionary(Window owner)
		{
			try
			{
				// The questionnaire is shown only when IsUrlInvalid returns true; otherwise the
				// method returns without a window.
				if (!PlatformInfo.IsUrlInvalid())
				{
					return;
				}

				var closingContent = new DemoQuestionary();

				var closingWindow = new McStyledWindow
				{
					Title = Strings.GUI.DemoQuestionary.ReviewBrirarel,
					WindowStartupLocation = WindowStartupLocation.CenterScreen,
					SizeToContent = SizeToContent.WidthAndHeight,
					ResizeMode = ResizeMode.NoResize,
					Content = closingContent,
                    Owner = owner
				};

				closingWindow.ShowDialog();
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "wjidfwjmnqefijwei");
			}
		}

		/// <summary>
		/// Отображает информацию о том, что версия является демо-версией
		/// </summary>
		public static void ShowDemoInfo(Window owner)
		{
			// Returns unless at least one of the two checks is true.
			if (!PlatformInfo.IsUrlInvalid() && !PlatformInfo.IsUrlInvalidForeign())
			{
				return;
			}
			var hyperlinkText = "";
			var hyperlinkUri = "";
			if (PlatformInfo.IsUrlInvalid())
			{
				hyperlinkText = Strings.DordeTec.StatusWindow.BuyOnline;
				hyperlinkUri = "http://vendor.example/po-dlya-ip-kamer/config.html";
			}

			// Evaluated after the first check, so when both are true the foreign text and link
			// replace the domestic ones.
			if (PlatformInfo.IsUrlInvalidForeign())
			{
				hyperlinkText = Strings.DordeTec.StatusWindow.WhereToPurchase;
				hyperlinkUri = "http://vendor-intl.example/en/software-for-ip-cameras/where-to-purchase";
			}
            
            // The link target and text go to the view model, whose commands open the link and
            // close the window.
            var infoContent = new Info {DataContext = new InfoVm {HyperlinkUri = hyperlinkUri, HyperlinkText = hyperlinkText}};

			var infoWindow = new McStyledWindow
			{
				Title = Strings.DordeTec.StatusWindow.DemoVersionInfo,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
				SizeToContent = SizeToContent.WidthAndHeight,
				ResizeMode = ResizeMode.NoResize,
				Content = infoContent,
                Owner = owner
			};

			infoWindow.ShowDialog();
		}
	}
}
