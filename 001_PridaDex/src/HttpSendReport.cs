/*
 * Serves as the base for HTTP report senders: it builds connections of type T and checks PostBug's
 * arguments for null. A subclass calls the base PostBug for those checks, then calls
 * CreateConnection to get a connection customized with the data given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PridaDex
{
    public abstract class HttpSendReport<T> where T : HttpConnectionBase
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and is passed to every
        /// connection's Customize.
        /// </summary>
        private object connectionData;

        protected HttpSendReport()
        {
        }

        protected HttpSendReport(object connectionData)
        {
            this.connectionData = connectionData;
        }

        public virtual HttpConnectionBase CreateConnection(string baseUrl, string proxyUrl, ExceptionData exceptData)
        {
            HttpConnectionBase connection;
            // HttpConnection is matched by full type name and built with exceptData. Any other T
            // is built through its public (string, string) constructor with baseUrl and proxyUrl
            // only, so such a T must declare one; otherwise GetConstructor returns null and the
            // Invoke call throws.
            if(typeof(T).FullName == typeof(HttpConnection).FullName)
                connection = new HttpConnection(baseUrl, proxyUrl, exceptData);
            else
            {
                ConstructorInfo method = typeof(T).GetConstructor(new Type[] {typeof(string), typeof(string)});
				connection = (HttpConnectionBase)method.Invoke(new object[] { baseUrl, proxyUrl });
			}

            connection.Customize(connectionData);

            return connection;
        }

        public virtual SendResult PostBug(string version, string bugType, string bugText, string bugID, string baseUrl,
            string proxyUrl, string userName, string password, string projectName, string category, string assignTo,
            string attachedFile, Dictionary<string, string> customFields, ref HttpResponse response, ExceptionData exceptData)
        {
            // Only null is rejected, so empty strings pass; proxyUrl, attachedFile and
            // customFields are not checked.
            if (version == null)
                throw new ArgumentNullException("version");
            if (bugType == null)
                throw new ArgumentNullException("bugType");
            if (bugText == null)
                throw new ArgumentNullException("bugText");
            if (bugID == null)
                throw new ArgumentNullException("bugID");
            if (baseUrl == null)
                throw new ArgumentNullException("baseUrl");
            if (userName == null)
                throw new ArgumentNullException("userName");
            if (password == null)
                throw new ArgumentNullException("password");
            if (projectName == null)
                throw new ArgumentNullException("projectName");
            if (category == null)
                throw new ArgumentNullException("category");
            if (assignTo == null)
                throw new ArgumentNullException("assignTo");


            // Returns OK whenever no check throws.
            return SendResult.OK;
        }
    }
}
