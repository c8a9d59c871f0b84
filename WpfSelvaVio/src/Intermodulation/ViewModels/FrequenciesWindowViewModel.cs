/*
 * Holds two editable lists of frequency rows, imposed and avoided, each paired with a collection
 * of selected rows that the view keeps filled. The constructor copies the lists from the given
 * FrequenciesData and builds add, remove, remove-all and import commands for each list, plus copy
 * and paste that act on whichever list ActiveList names through _activeList. Import asks the view
 * for a file path and reads .txt or .cug content as Hz. It keeps values within the bounds from 170
 * to 1300 and appends them as kHz rows. Paste reads clipboard lines as kHz and writes them over
 * the rows from the first selected one onward.
 */
using System;
using ReactiveUI;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using DynamicData;
using System.Reactive;
using System.Reactive.Linq;
using SeldeVo;
using System.Threading.Tasks;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Wpf_SelvaVio.Intermodulation.Models;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
	public class FrequenciesWindowViewModel: ViewModelBase
	{
		/// <summary>
		/// The list that copy and paste act on, kept in step with ActiveList by the constructor's
		/// subscription; null when ActiveList is neither Imposed nor Avoided, which makes both
		/// actions return early.
		/// </summary>
		private ObservableCollection<FrequencyViewModel> _activeList = null;

		[Reactive]
		public ActiveList ActiveList { get; set; }
		public Action<FrequenciesData> CloseAndReturnResult { get; set; }
		public ReactiveCommand<Unit,Unit> AddImposedFrequencyCommand { get; }
		public ReactiveCommand<Unit,Unit> RemoveImposedFrequenciesCommand { get; }
		public ReactiveCommand<Unit,Unit> RemoveAllImposedFrequenciesCommand { get; }
		public ReactiveCommand<Unit,Unit> ImportImposedFrequenciesCommand { get; }

		public ReactiveCommand<Unit,Unit> AddAvoidedFrequencyCommand { get; }
		public ReactiveCommand<Unit,Unit> RemoveAvoidedFrequenciesCommand { get; }
		public ReactiveCommand<Unit,Unit> RemoveAllAvoidedFrequenciesCommand { get; }
		public ReactiveCommand<Unit, Unit> ImportAvoidedFrequenciesCommand { get; }
		public ReactiveCommand<Unit,Unit> CopyCommand { get; }
		public ReactiveCommand<Unit,Unit> PasteCommand { get; }
		public ObservableCollection<FrequencyViewModel> ImposedFrequencies { get; } = new ObservableCollection<FrequencyViewModel>();
		public ObservableCollection<FrequencyViewModel> SelectedImposedFrequencies { get; } = new ObservableCollection<FrequencyViewModel>();
		public ObservableCollection<FrequencyViewModel> AvoidedFrequencies { get; } = new ObservableCollection<FrequencyViewModel>();
		public ObservableCollection<FrequencyViewModel> SelectedAvoidedFrequencies { get; } = new ObservableCollection<FrequencyViewModel>();

		/// <summary>
		/// Both interactions need a handler registered by the view before they fire, otherwise
		/// ReactiveUI's Handle throws; the first shows a message and the second returns a chosen
		/// file path, empty or null when none is chosen.
		/// </summary>
		public Interaction<string, Unit> ShowExclamation = new Interaction<string, Unit>();
		public Interaction<Unit, string> SelectSolutionFileInteraction = new Interaction<Unit, string>();
		public FrequenciesWindowViewModel(FrequenciesData data)
		{
			ImposedFrequencies.AddRange(data.ImposedFrequencies);
			AvoidedFrequencies.AddRange(data.AvoidedFrequencies);

			// WhenAnyValue emits the current value on subscribe and again on each change, so
			// _activeList is set before any command can run.
			this.WhenAnyValue(x => x.ActiveList).Subscribe(x =>
			{
				_activeList = x switch
				{
					ActiveList.Imposed => ImposedFrequencies,
					ActiveList.Avoided => AvoidedFrequencies,
					_ => null
				};
			});

			AddImposedFrequencyCommand = ReactiveCommand.Create(() =>
			{
				ImposedFrequencies.Add(new FrequencyViewModel());
			});
			RemoveImposedFrequenciesCommand = ReactiveCommand.Create(() =>
			{
				// Loops over a snapshot, so any change to the selection while rows are removed
				// cannot break the enumeration.
				foreach(var x in SelectedImposedFrequencies.ToList())
				{
					ImposedFrequencies.Remove(x);
				}
				SelectedImposedFrequencies.Clear();

			}, this.WhenAnyValue(x => x.SelectedImposedFrequencies.Count).Select(x =>
			{
				return x > 0;
			}));
			RemoveAllImposedFrequenciesCommand = ReactiveCommand.Create(() =>
			{
				ImposedFrequencies.Clear();

			}, this.WhenAnyValue(x => x.ImposedFrequencies.Count).Select(x =>
			{
				return x > 0;
			}));
			ImportImposedFrequenciesCommand = ReactiveCommand.CreateFromTask(async () =>
			{
				await ImportSolutions(ImposedFrequencies);
			});
			ImportAvoidedFrequenciesCommand = ReactiveCommand.CreateFromTask(async () =>
			{
				await ImportSolutions(AvoidedFrequencies);
			});

			AddAvoidedFrequencyCommand = ReactiveCommand.Create(() =>
			{
				AvoidedFrequencies.Add(new FrequencyViewModel());
			});
			RemoveAvoidedFrequenciesCommand = ReactiveCommand.Create(() =>
			{
				foreach(var x in SelectedAvoidedFrequencies.ToList())
				{
					AvoidedFrequencies.Remove(x);
				}
				SelectedAvoidedFrequencies.Clear();

			}, this.WhenAnyValue(x => x.SelectedAvoidedFrequencies.Count).Select(x =>
			{
				return x > 0;
			}));
			RemoveAllAvoidedFrequenciesCommand = ReactiveCommand.Create(() =>
			{
				AvoidedFrequencies.Clear();

			}, this.WhenAnyValue(x => x.AvoidedFrequencies.Count).Select(x =>
			{
				return x > 0;
			}));

			PasteCommand = ReactiveCommand.Create(PasteClipboardData);
			CopyCommand = ReactiveCommand.Create(CopyToClipboard);
		}
		private void PasteClipboardData()
		{
			if (Clipboard.ContainsText() == false)
				return;
			if (_activeList == null)
				return;

			ObservableCollection<FrequencyViewModel> selectedList = null;
			if (ActiveList == ActiveList.Imposed)
			{
				selectedList = SelectedImposedFrequencies;
			}
			else if (ActiveList == ActiveList.Avoided)
			{
				selectedList = SelectedAvoidedFrequencies;
			}
			else
				return;

			// Blank lines are dropped; each remaining line must be a whole integer in kHz between
			// the converted 170 and 1300 bounds, and any other line is skipped.
			var lines = Clipboard.GetText().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			var values = new List<int>();
			var fmin = DataConverter.FreqMHzToKHz(170);
			var fmax = DataConverter.FreqMHzToKHz(1300);

			foreach (var x in lines)
			{
				if (int.TryParse(x, out int value))
				{
					if (value >= fmin && value <= fmax)
					{
						values.Add(value);
					}
				}
			}
			if (values.Count > 0)
			{
				int index;

				// The rows from the first selected row onward are replaced by as many rows as
				// there are values. Example: list A,B,C,D,E with C selected (index 2) and two
				// values x,y removes indices 3 then 2, giving A,B,E, then inserts to give
				// A,B,x,y,E. Removal runs from the highest index down so that earlier indexes stay
				// valid; indexes past the end are skipped and the extra values are simply
				// inserted.
				if (selectedList.Count > 0)
				{
					// First() is the first item in selection order, which need not be the row with
					// the lowest index.
					var firstSelectedItem = selectedList.First();
					var firstSelectedIndex = _activeList.IndexOf(firstSelectedItem);

					if (firstSelectedIndex >= 0 && _activeList.Count > 0)
					{
						for (var i = firstSelectedIndex + values.Count - 1; i >= firstSelectedIndex; i--)
						{
							if (i < _activeList.Count)
								_activeList.RemoveAt(i);
						}
					}
					index = firstSelectedIndex >= 0 ? firstSelectedIndex : 0;
				}
				else
					index = 0;

				foreach (var x in values)
				{
					_activeList.Insert(index++, new FrequencyViewModel { FrequencyKHz = x });
				}
			}
		}
		private void CopyToClipboard()
		{
			if (_activeList == null)
				return;
			// An empty list stops here, yet a non-empty list with no selection still sets the
			// clipboard to an empty string.
			if (_activeList.Count == 0)
				return;

			ObservableCollection<FrequencyViewModel> selectedList = null;
			if (this.ActiveList == ActiveList.Imposed)
			{
				selectedList = this.SelectedImposedFrequencies;
			}
			else if (this.ActiveList == ActiveList.Avoided)
			{
				selectedList = this.SelectedAvoidedFrequencies;
			}
			else
				return;

			try
			{
				// Writes one kHz value per line, the form that PasteClipboardData reads back;
				// clipboard errors are logged rather than shown.
				Clipboard.SetText(string.Join("\n", selectedList.Select(x => $"{x.FrequencyKHz}")));
			}
			catch (Exception e)
			{
				Log.WriteStringToLog(e, nameof(CopyToClipboard));
			}
		}
		private async Task ImportSolutions(ObservableCollection<FrequencyViewModel> frequencies)
		{
			var fname = await this.SelectSolutionFileInteraction.Handle(Unit.Default);
			if (string.IsNullOrEmpty(fname) == false)
			{
				var ext = Path.GetExtension(fname);
				var extension = Path.GetExtension(fname);

				// The match is case-sensitive, so ".TXT" falls to the default branch and shows the
				// unsupported-format message.
				switch (extension)
				{
					case ".txt":
						await ImportSolutionFromTxtFormat(fname, frequencies);
						break;
					case ".cug":
						await ImportSolutionFromCugFormat(fname, frequencies);
						break;
					default:
						var message = $"Frequency solutions file format: {ext} not supported.";
						await this.ShowExclamation.Handle(message);
						break;
				}
			}
		}
		private async Task ImportSolutionFromTxtFormat(string fname, ObservableCollection<FrequencyViewModel> frequencies)
		{
			try
			{
				var values = IntermodulationMainWndViewModel.ImportTxtFormat(fname);
				var ret = new List<int>();
				// These bounds are in Hz, so the values read from the text file are compared as
				// Hz.
				var fmin = DataConverter.FreqMHzToHz(170);
				var fmax = DataConverter.FreqMHzToHz(1300);

				foreach (var x in values)
				{
					if (x >= fmin && x <= fmax)
						ret.Add(x);
				}
				ImportSolutions(ret, frequencies);
			}
			catch (Exception e)
			{
				var message = new StringBuilder();
				message.AppendLine("Error occurred saving frequencies solutions.");
				message.Append(e.Message);
				await this.ShowExclamation.Handle(message.ToString());
			}
		}
		private async Task ImportSolutionFromCugFormat(string fname, ObservableCollection<FrequencyViewModel> frequencies)
		{
			try
			{
				var xdoc = XDocument.Load(fname);
				// Only a root element named custom_groups is read; any other root returns without
				// a message.
				var xgroups = xdoc.Element("custom_groups");

				if (xgroups != null)
				{
					var xfrequencies = Brarolio.Core.Data.XmlParser.GetElement(xgroups, "frequencies");

					if (xfrequencies != null)
					{
						var values = new List<int>();
						var fmin = DataConverter.FreqMHzToHz(170);
						var fmax = DataConverter.FreqMHzToHz(1300);

						foreach (var xchannel in xfrequencies.Elements("channel"))
						{
							var value = 0;

							// Channels whose frequency attribute GetAttribute cannot read are
							// skipped; readable values are taken as kHz and converted to Hz for
							// the range test.
							if (Brarolio.Core.Data.XmlParser.GetAttribute(xchannel, "frequency", ref value))
							{
								var valueHz = DataConverter.FreqKHzToHz(value);

								if (valueHz >= fmin && valueHz <= fmax)
									values.Add(valueHz);
							}
						}
						ImportSolutions(values, frequencies);
					}
				}
			}
			catch (Exception e)
			{
				var message = new StringBuilder();
				message.AppendLine("Error occurred loading frequencies solutions.");
				message.Append(e.Message);
				await this.ShowExclamation.Handle(message.ToString());
			}
		}
		/// <summary>
		/// Inserting at Count appends, so imported rows follow the existing ones. Each Hz value is
		/// converted to kHz and cast to int; an empty value list or a null destination leaves the
		/// list unchanged.
		/// </summary>
		private void ImportSolutions(List<int> values, ObservableCollection<FrequencyViewModel> destinationList)
		{
			if (values.Count > 0)
			{
				if (destinationList == null)
					return;

				foreach (var x in values)
				{
					destinationList.Insert(destinationList.Count, new FrequencyViewModel { FrequencyKHz = (int)DataConverter.FreqHzToKHz(x) });
				}
			}
		}
	}
}
