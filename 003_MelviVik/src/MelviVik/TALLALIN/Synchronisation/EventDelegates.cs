/*
 * Callback signatures for synchronisation status text, progress bar setup and advance, process
 * information, and a parameterless completion signal.
 */
namespace MelviVik.TALLALIN.Synchronisation
{
    public delegate void DelegateStatusBarText(string s);
    public delegate void DelegateThreadFinished();
    public delegate void DelegateSetupProgressBar(int min, int max, int value);
    public delegate void DelegateUpdateProgressBar(int value);
    public delegate void DelegateProcessInfo(string s);
}
