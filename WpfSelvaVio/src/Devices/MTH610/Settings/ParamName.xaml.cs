/*
 * Shows and edits the transmitter name, parameter 0 of domain 0, in a text box limited to that
 * parameter's size. AttachEvents and DetachEvents add and remove one handler on every transmitter
 * parameter. The handler moves to the UI thread and reloads the box only for parameter 0, and
 * Apply writes the box back through UpdateParameter.
 */
using System.ComponentModel;
using Brarolio.Core.DataList;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTH610.Settings
{
	/// <summary>
	/// Channel header of the RF and AUDIO pages: the transmitter name (parameter 0).
	/// </summary>
	public partial class ParamName : MTH610DeviceSettings
	{
		public ParamName()
		{
			InitializeComponent();
			_gridMain = gridMain;
		}

		protected override void IntilizeControls()
		{
			txtName.MaxLength = _transmitter.Name.Size;
		}

		public override void AttachEvents()
		{
			base.AttachEvents();

			foreach (Parameter par in _transmitter.Parameters.Values)
				par.PropertyChanged += Parameter_ValueChanged;
		}

		public override void DetachEvents()
		{
			base.DetachEvents();

			foreach (Parameter par in _transmitter.Parameters.Values)
				par.PropertyChanged -= Parameter_ValueChanged;
		}

		protected override void UpdateParameters()
		{
			DeviceSetting.SetValue(txtName, _transmitter.Parameters[0]);
		}

		void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				// Invoke runs the handler again on the UI thread and waits for it, so the text box
				// is never touched off that thread.
				Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
				return;
			}

			Parameter par = sender as Parameter;
			// Every parameter is subscribed, but events for any other domain or ID are ignored.
			if (par != null && par.DomainId == 0 && par.ID == 0)
				UpdateParameters();
		}

		protected override void EvidenceChanges()
		{
			DeviceSetting.CheckChanged(txtName, _transmitter.Parameters[0]);
		}

		public override bool Apply()
		{
			return UpdateParameter(txtName, _transmitter.Parameters[0]);
		}
	}
}
