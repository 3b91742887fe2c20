/* Stand-in for Shell32.dll's SHChangeNotify: there is no shell here to notify. */
int SHChangeNotify(int eventId, int flags, void *item1, void *item2)
{
    return 0;
}
