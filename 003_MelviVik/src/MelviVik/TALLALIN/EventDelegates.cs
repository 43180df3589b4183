/*
 * Callback signatures for reporting status, setting up and advancing a progress bar, and
 * signalling thread completion with a message and a code; the three internal ones mirror public
 * signatures.
 */
using System.Windows.Forms;

namespace MelviVik.TALLALIN
{
    delegate void LocalDelegateUpdateStatus( object obj );
    delegate void LocalDelegateSetupProgressBar( int min, int max, int value );
    delegate void LocalDelegateUpdateProgressBar( int value );

    public delegate void DelegateSetupProgressBar( int min, int max, int value );
    public delegate void DelegateUpdateProgressBar( int value );
    public delegate void DelegateThreadFinished( string msg, int code );
    public delegate void DelegateUpdateStatus( object msg );
    
}
