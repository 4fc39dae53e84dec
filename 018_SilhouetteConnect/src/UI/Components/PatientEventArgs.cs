using System;

namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// The patient whose check or selection changed in a <see cref="PatientFilterControl"/>.
    /// </summary>
    public class PatientEventArgs : EventArgs
    {
        public PatientEventArgs(PatientDetailsEx patient)
        {
            Patient = patient;
        }

        public PatientDetailsEx Patient { get; }
    }
}
