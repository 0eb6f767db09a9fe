/*
 * Delegate types for update notifications, tab loading and generic cache purge notifications.
 */
namespace TT
{
	public delegate void UpdateHandler(object sender, UpdateEventArgs uea);
    public delegate void LoadTabDelegate();
    public delegate void OnPurgedFromCacheHandler<K, V>(object sender, PurgedEventArgs<K, V> e);
}
