/*
 * Event arguments carrying one payload of any type.
 */
using System;

namespace Wpf_SelvaVio.Plugin
{
    public class UpdateTreeNodeNameEventArgs : EventArgs
    {

        /// <summary>
        /// Typed as object, so handlers must cast it; it stays null until assigned.
        /// </summary>
        public object Parameters { get; set; }

        public UpdateTreeNodeNameEventArgs()
        {

        }
    }
}
