/*
 * Declares an empty class with only a parameterless constructor.
 */
#region USINGS
using System.Windows;
#endregion

namespace USBCam.ViewModel_Classes.DatabaseProcessing
{
    class CreateDatabase
    {
        public CreateDatabase() { }
    }
}
