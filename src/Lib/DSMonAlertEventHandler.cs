/*
 * Signature for alert event callbacks that carry a DSMonAlertEventArgs payload.
 */
namespace DSMon.Lib
{
    public delegate void DSMonAlertEventHandler(object sender, DSMonAlertEventArgs e);
}
