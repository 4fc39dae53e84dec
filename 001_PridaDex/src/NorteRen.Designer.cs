namespace PridaDex
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.ComponentModel;

    using PridaDex.Dialogs.Main;
    using PridaDex.Log;

    [ToolboxBitmap(typeof(NorteRen))]
    public class NorteRen : System.ComponentModel.Component
    {
        public delegate void OnExceptionNotify(Exception Error, NorteRenOptions Options, ref bool Handled);
        public delegate void OnExceptionActionNotify (Exception Error, NorteRenOptions Options, EurekaActionType Action, ref bool Execute);
        public delegate void OnExceptionErrorNotify(Exception Error, NorteRenOptions Options, EurekaActionType Action, ref bool Retry);
        public delegate void OnCustomButtonClickNotify(Exception Error, NorteRenOptions Options , ref bool CloseDialog);
        public delegate void OnAttachedFilesRequest(Exception Error, NorteRenOptions Options, StringList AttachedFiles);
        public delegate void OnCustomDataRequest(Exception Error, NorteRenOptions Options, FieldList DataFields);
        public delegate void OnCustomWebFieldsRequest(Exception Error, NorteRenOptions Options, FieldList WebFields);

        private OnExceptionNotify m_OnExceptionNotify;
        public event OnExceptionNotify ExceptionNotify 
        { 
            add
            {
                OnExceptionNotify ptr;
                OnExceptionNotify previous = this.m_OnExceptionNotify;
                do
                {
                    ptr = previous;
                    OnExceptionNotify onExceptionNotify2 =
                        (OnExceptionNotify)Delegate.Combine(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnExceptionNotify>(ref this.m_OnExceptionNotify, onExceptionNotify2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
            remove
            {
                OnExceptionNotify ptr;
                OnExceptionNotify previous = this.m_OnExceptionNotify;
                do
                {
                    ptr = previous;
                    OnExceptionNotify onExceptionNotify2 =
                        (OnExceptionNotify)Delegate.Remove(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnExceptionNotify>(ref this.m_OnExceptionNotify, onExceptionNotify2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
        }

        private OnExceptionActionNotify m_OnExceptionActionNotify;
        public event OnExceptionActionNotify ExceptionActionNotify 
        { 
            add
            {
                OnExceptionActionNotify ptr;
                OnExceptionActionNotify previous = this.m_OnExceptionActionNotify;
                do
                {
                    ptr = previous;
                    OnExceptionActionNotify onExceptionActionNotify2 =
                        (OnExceptionActionNotify)Delegate.Combine(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnExceptionActionNotify>(ref this.m_OnExceptionActionNotify, onExceptionActionNotify2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
            remove
            {
                OnExceptionActionNotify ptr;
                OnExceptionActionNotify previous = this.m_OnExceptionActionNotify;
                do
                {
                    ptr = previous;
                    OnExceptionActionNotify onExceptionActionNotify2 =
                        (OnExceptionActionNotify)Delegate.Remove(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnExceptionActionNotify>(ref this.m_OnExceptionActionNotify, onExceptionActionNotify2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
        }

        private OnExceptionErrorNotify m_OnExceptionErrorNotify;
        public event OnExceptionErrorNotify ExceptionErrorNotify 
        { 
            add
            {
                OnExceptionErrorNotify ptr;
                OnExceptionErrorNotify previous = this.m_OnExceptionErrorNotify;
                do
                {
                    ptr = previous;
                    OnExceptionErrorNotify onExceptionErrorNotify2 =
                        (OnExceptionErrorNotify)Delegate.Combine(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnExceptionErrorNotify>(ref this.m_OnExceptionErrorNotify, onExceptionErrorNotify2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
            remove
            {
                OnExceptionErrorNotify ptr;
                OnExceptionErrorNotify previous = this.m_OnExceptionErrorNotify;
                do
                {
                    ptr = previous;
                    OnExceptionErrorNotify onExceptionErrorNotify2 =
                        (OnExceptionErrorNotify)Delegate.Remove(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnExceptionErrorNotify>(ref this.m_OnExceptionErrorNotify, onExceptionErrorNotify2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
        }

        private OnCustomButtonClickNotify m_OnCustomButtonClickNotify;
        public event OnCustomButtonClickNotify CustomButtonClickNotify 
        { 
            add
            {
                OnCustomButtonClickNotify ptr;
                OnCustomButtonClickNotify previous = this.m_OnCustomButtonClickNotify;
                do
                {
                    ptr = previous;
                    OnCustomButtonClickNotify onCustomButtonClickNotify2 =
                        (OnCustomButtonClickNotify)Delegate.Combine(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnCustomButtonClickNotify>(ref this.m_OnCustomButtonClickNotify, onCustomButtonClickNotify2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
            remove
            {
                OnCustomButtonClickNotify ptr;
                OnCustomButtonClickNotify previous = this.m_OnCustomButtonClickNotify;
                do
                {
                    ptr = previous;
                    OnCustomButtonClickNotify onCustomButtonClickNotify2 =
                        (OnCustomButtonClickNotify)Delegate.Remove(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnCustomButtonClickNotify>(ref this.m_OnCustomButtonClickNotify, onCustomButtonClickNotify2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
        }

        private OnAttachedFilesRequest m_OnAttachedFilesRequest;

        public event OnAttachedFilesRequest AttachedFilesRequest 
        { 
            add
            {
                OnAttachedFilesRequest ptr;
                OnAttachedFilesRequest previous = this.m_OnAttachedFilesRequest;
                do
                {
                    ptr = previous;
                    OnAttachedFilesRequest onAttachedFilesRequest2 =
                        (OnAttachedFilesRequest)Delegate.Combine(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnAttachedFilesRequest>(ref this.m_OnAttachedFilesRequest, onAttachedFilesRequest2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
            remove
            {
                OnAttachedFilesRequest ptr;
                OnAttachedFilesRequest previous = this.m_OnAttachedFilesRequest;
                do
                {
                    ptr = previous;
                    OnAttachedFilesRequest onAttachedFilesRequest2 =
                        (OnAttachedFilesRequest)Delegate.Remove(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnAttachedFilesRequest>(ref this.m_OnAttachedFilesRequest, onAttachedFilesRequest2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
        }

        private OnCustomDataRequest m_OnCustomDataRequest;
        public event OnCustomDataRequest CustomDataRequest 
        { 
            add
            {
                OnCustomDataRequest ptr;
                OnCustomDataRequest previous = this.m_OnCustomDataRequest;
                do
                {
                    ptr = previous;
                    OnCustomDataRequest onCustomDataRequest2 =
                        (OnCustomDataRequest)Delegate.Combine(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnCustomDataRequest>(ref this.m_OnCustomDataRequest, onCustomDataRequest2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
            remove
            {
                OnCustomDataRequest ptr;
                OnCustomDataRequest previous = this.m_OnCustomDataRequest;
                do
                {
                    ptr = previous;
                    OnCustomDataRequest onCustomDataRequest2 =
                        (OnCustomDataRequest)Delegate.Remove(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnCustomDataRequest>(ref this.m_OnCustomDataRequest, onCustomDataRequest2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
        }

        private OnCustomWebFieldsRequest m_OnCustomWebFieldsRequest;
        public event OnCustomWebFieldsRequest CustomWebFieldsRequest 
        { 
            add
            {
                OnCustomWebFieldsRequest ptr;
                OnCustomWebFieldsRequest previous = this.m_OnCustomWebFieldsRequest;
                do
                {
                    ptr = previous;
                    OnCustomWebFieldsRequest onCustomWebFieldsRequest2 =
                        (OnCustomWebFieldsRequest)Delegate.Combine(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnCustomWebFieldsRequest>(ref this.m_OnCustomWebFieldsRequest, onCustomWebFieldsRequest2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
            remove
            {
                OnCustomWebFieldsRequest ptr;
                OnCustomWebFieldsRequest previous = this.m_OnCustomWebFieldsRequest;
                do
                {
                    ptr = previous;
                    OnCustomWebFieldsRequest onCustomWebFieldsRequest2 =
                        (OnCustomWebFieldsRequest)Delegate.Remove(ptr, value);
                    previous =
                        System.Threading.Interlocked.CompareExchange<OnCustomWebFieldsRequest>(ref this.m_OnCustomWebFieldsRequest, onCustomWebFieldsRequest2, ptr);
                }
                while (!object.ReferenceEquals(ptr, previous));
            }
        }

        public void ExceptionNotifyInvoker(Exception Error, NorteRenOptions Options, ref bool Handled)
        {
            if (this.m_OnExceptionNotify != null)
                this.m_OnExceptionNotify(Error, Options, ref Handled);
        }

        public void ExceptionActionNotifyInvoker(Exception Error, NorteRenOptions Options, EurekaActionType Action, ref bool Execute)
        {
            if (this.m_OnExceptionActionNotify != null)
                this.m_OnExceptionActionNotify(Error, Options, Action, ref Execute);
        }

        public void ExceptionErrorNotifyInvoker(Exception Error, NorteRenOptions Options, EurekaActionType Action, ref bool Retry)
        {
            if (this.m_OnExceptionErrorNotify != null)
                this.m_OnExceptionErrorNotify(Error, Options, Action, ref Retry);
        }

        public void CustomButtonClickNotifyInvoker(Exception Error, NorteRenOptions Options, ref bool CloseDialog)
        {
            if (this.m_OnCustomButtonClickNotify != null)
                this.m_OnCustomButtonClickNotify(Error, Options, ref CloseDialog);
        }

        public void AttachedFilesRequestInvoker(Exception Error, NorteRenOptions Options, StringList AttachedFiles)
        {
            if (this.m_OnAttachedFilesRequest != null)
                this.m_OnAttachedFilesRequest(Error, Options, AttachedFiles);
        }

        public void CustomDataRequestInvoker(Exception Error, NorteRenOptions Options, FieldList DataFields)
        {
            if (this.m_OnCustomDataRequest != null)
                this.m_OnCustomDataRequest(Error, Options, DataFields);
        }

        public void CustomWebFieldsRequestInvoker(Exception Error, NorteRenOptions Options, FieldList WebFields)
        {
            if (this.m_OnCustomWebFieldsRequest != null)
                this.m_OnCustomWebFieldsRequest(Error, Options, WebFields);
        }

        public NorteRen()
        {
            lock (ExceptionHandler.NorteRenComponents)
            {
                ExceptionHandler.NorteRenComponents.Add(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (ExceptionHandler.NorteRenComponents)
            {
                ExceptionHandler.NorteRenComponents.Remove(this);
            }
            base.Dispose(disposing);
        }

    }
}
