/*
 * Builds and shows a modal WPF prompt that asks for a line of text. Create returns a Model
 * view-model whose title is the program name, and callers configure it through ITextInputDialog.
 * Calling ShowDialog on the model creates the view, binds the model as its DataContext and blocks
 * until the window closes. The Ok and Cancel commands reach the window through the RequestClose
 * callback, so the result is true for Ok and false for Cancel.
 */
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using ElteNo.Properties;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElteNoPublic.Tools;
using System.Windows.Markup;
using ElteNoPublic.Base.Windows;
using SapsCommonResources;
using Application = System.Windows.Application;
using MessageBox = System.Windows.Forms.MessageBox;

namespace InstructorApplication
{
	public static class TextInputDialog
	{
		public static ITextInputDialog Create()
		{
			// The Title set here replaces the assembly title that the Model field starts with.
			return new Model
			{
				Title = Tools.ProgramName,
			};
		}

		/// <summary>
		/// Only Model.ShowDialog calls this, passing itself, so the cast to Model always succeeds.
		/// The lambda captures this view, which lets the model close its own window without
		/// referring to it.
		/// </summary>
		private static bool? ShowDialog(ITextInputDialog vm)
		{
			TextInputDialogView v = new TextInputDialogView(LleapEventHubHandlerService.Instance());
			(vm as Model).RequestClose = a =>
			{
				// DialogResult becomes the value that the ShowDialog call below returns.
				v.DialogResult = a;
				v.Close();
			};

			// Topmost is set before showing, so the prompt opens above the application's other
			// windows.
			v.Topmost = true;
			v.DataContext = vm;
			return v.ShowDialog();
		}

		private class Model : PropertyChangedBase, ITextInputDialog
		{
			private Icon icon = SystemIcons.Question;
			private BitmapImage iconImageSource;
			private string question = "<empty>";
			private string title = AssemblyInfo.GetAssemblyInfo(AssemblyInfoEnum.Title);
			private string input = default;
			private string ok = Resources.DisableableMessage_Ok;
			private string cancel = Resources.DisableableMessage_Cancel;

			private RelayCommand okCommand;
			private RelayCommand cancelCommand;

			public Model()
			{
			}

			/// <summary>
			/// The converted image is built on first read and cached. The Icon setter clears the
			/// cache, so the next read rebuilds it from the new icon.
			/// </summary>
			public BitmapImage IconImageSource => iconImageSource ?? (iconImageSource = FromIcon(icon));

			private static BitmapImage FromIcon(Icon icon)
			{
				var ms = new MemoryStream();
				icon.ToBitmap().Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				// Save leaves the stream at its end. Rewinding it lets BitmapImage read the PNG
				// from the first byte.
				ms.Position = 0L;
				var bi = new BitmapImage();

				bi.BeginInit();
				bi.StreamSource = ms;
				bi.EndInit();

				return bi;
			}

			public Icon Icon
			{
				get => icon;
				set
				{
					if (icon == value)
						return;

					icon = value;
					// The cache is dropped before notifying, so bindings that re-read
					// IconImageSource get an image of the new icon.
					iconImageSource = null;
					this.NotifyPropertyChanged(() => Icon);
					this.NotifyPropertyChanged(() => IconImageSource);
				}
			}

			public string Question
			{
				get => question;
				set
				{
					// The equality check skips notifications when the value does not change. Every
					// setter below follows the same pattern.
					if (question == value)
						return;

					question = value;
					this.NotifyPropertyChanged(() => Question);
				}
			}

			public string Title
			{
				get => title;
				set
				{
					if (title == value)
						return;

					title = value;
					this.NotifyPropertyChanged(() => Title);
				}
			}

			public string Input
			{
				get => input;
				set
				{
					if (input == value)
						return;

					input = value;
					this.NotifyPropertyChanged(() => Input);
				}
			}

			public string Ok
			{
				get => ok;
				set
				{
					if (ok == value)
						return;

					ok = value;
					this.NotifyPropertyChanged(() => Ok);
				}
			}

			public string Cancel
			{
				get => cancel;
				set
				{
					if (cancel == value)
						return;

					cancel = value;
					this.NotifyPropertyChanged(() => Cancel);
				}
			}

			public Action<bool> RequestClose { get; set; }

			private void CloseAction(bool result)
			{
				RequestClose?.Invoke(result);
			}

			private void OkAction()
			{
				CloseAction(true);
			}

			private void CancelAction()
			{
				CloseAction(false);
			}

			/// <summary>
			/// The command is created lazily and the same instance is returned on each read. Its
			/// parameter is ignored.
			/// </summary>
			public ICommand OkCommand => okCommand ?? (okCommand = new RelayCommand(p => OkAction()));

			public ICommand CancelCommand => cancelCommand ?? (cancelCommand = new RelayCommand(p => CancelAction()));

			public bool? ShowDialog()
			{
				return TextInputDialog.ShowDialog(this);
			}
		}
	}
}
