/*
 * Creates Web API controllers from a Windsor container, giving each request its own lifetime scope
 * and making the current request available to components resolved within it.
 */
using System;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using log4net;
using Castle.Windsor;
using Castle.MicroKernel.Lifestyle;
using log4net.Core;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Infrastructure;

namespace Silhouette.Api.Infrastructure
{
	public class WindsorCompositionRoot : IHttpControllerActivator
	{
		private readonly IWindsorContainer container;

		public WindsorCompositionRoot( IWindsorContainer container )
		{
			this.container = container;
		}

		public IHttpController Create( HttpRequestMessage request , HttpControllerDescriptor controllerDescriptor , Type controllerType )
		{
			// The scope is begun before anything is resolved so that scoped components bind to it,
			// and it is disposed with the request.
			var scope = container.BeginScope();
			request.RegisterForDispose( scope );
			var requestMessageProvider = (HttpRequestMessageProvider)container.Resolve<IHttpRequestMessageProvider>();
			// This is set before the controller is resolved so that dependencies built during
			// resolution can read the request. The cast requires the registered provider to be an
			// HttpRequestMessageProvider.
			requestMessageProvider.HttpRequestMessage = request;
			var controller = (IHttpController)container.Resolve( controllerType );
			// Releasing the controller along with the request lets Windsor dispose what it tracked
			// for it.
			request.RegisterForDispose( new DisposableAction( () => container.Release( controller ) ));
			return controller;
		}
	}
}
