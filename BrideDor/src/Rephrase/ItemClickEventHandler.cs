/*
 * Signature for handlers that receive an item click and its event arguments.
 */
namespace BrideDor.Rephrase;

public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
