namespace TalmeLio.TinyTwitter.Utils
{
    /// <summary>
    /// Application-wide values FrmHome hands out through MyGlobals; no caller reads one yet.
    /// </summary>
    public class Globals
    {
    }
}
