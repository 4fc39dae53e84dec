using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Silhouette.Common.Util;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class TextTemplateBuilderTests
    {
        /// <summary>
        /// A dependency the builder holds but these cases never call: every call returns the default value.
        /// </summary>
        private sealed class Unused<T> : RealProxy
        {
            private Unused() : base(typeof(T)) { }

            public static T Create() => (T)new Unused<T>().GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                object value = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        private static TextTemplateBuilder Builder() => new TextTemplateBuilder(
            Unused<IAssessmentTypeDataLoader>.Create(), Unused<IMeasurementCalculator>.Create(),
            Unused<IAssessmentRepository>.Create(), Unused<IPatientNoteRepository>.Create());

        [Fact]
        public void BuildHandsOverTheContextWithItsFormatsAndStartsAfresh()
        {
            var builder = Builder();

            TextTemplateContext context = builder.Init("yyyy-MM-dd", "yyyy-MM-dd HH:mm").AddWound(null).Build();

            Assert.Equal("yyyy-MM-dd", context.DateFormat);
            Assert.Equal("yyyy-MM-dd HH:mm", context.DateTimeFormat);
            Assert.Null(context["wound"]);
            Assert.Equal("2024-02-29", context.FormatDateTime(new DateTime(2024, 2, 29, 13, 5, 0), null));
            Assert.Throws<InvalidOperationException>(() => builder.Build());
            Assert.Throws<InvalidOperationException>(() => builder.AddWound(null));
        }

        [Fact]
        public void FormatsNotGivenComeFromTheOrganisationSettings()
        {
            TextTemplateContext context = Builder().Init().Build();

            Assert.Equal(Silhouette.Shared.Settings.OrganisationSettings.Instance.DateFormat, context.DateFormat);
            Assert.Equal(Silhouette.Shared.Settings.OrganisationSettings.Instance.DateTimeFormat, context.DateTimeFormat);
        }
    }
}
