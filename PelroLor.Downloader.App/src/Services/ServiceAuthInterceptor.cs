/*
 * Adds an "Authorization: Bearer" header with a fixed token to outgoing gRPC unary and
 * server-streaming calls. Each of these overrides passes the call's context through
 * AddAuthentication and continues with the returned context. Other call kinds keep the base
 * Interceptor behaviour unchanged.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using System;
using System.Net;

namespace PelroLor.Downloader.App.Services
{
    /// <summary>
    /// gRPC call interceptor to send Service auth Bearer token for each request
    /// </summary>
    public class ServiceAuthInterceptor : Interceptor
    {
        private string authToken;
        
        /// <summary>
        /// A null or blank token is stored as it is, and then no header is added.
        /// </summary>
        public ServiceAuthInterceptor(string? authToken)
        {
            this.authToken = authToken!;
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(
                TRequest request, ClientInterceptorContext<TRequest, TResponse> context,
                AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
        {
            context = AddAuthentication<TRequest, TResponse>(context);

            return base.AsyncUnaryCall(request, context, continuation);
        }

        public override  AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(TRequest request, ClientInterceptorContext<TRequest, TResponse> context, AsyncServerStreamingCallContinuation<TRequest, TResponse> continuation)
        {
            context = AddAuthentication<TRequest, TResponse>(context);
            return base.AsyncServerStreamingCall<TRequest, TResponse>(request, context, continuation);
        }

        /// <summary>
        /// Reuses the caller's header collection when there is one, or else starts a new one, and
        /// adds the entry unless Contains reports it present. A new context is built because the
        /// options of an existing one can't be replaced in place.
        /// </summary>
        private ClientInterceptorContext<TRequest, TResponse> AddAuthentication<TRequest, TResponse>(
                ClientInterceptorContext<TRequest, TResponse> context) 
                    where TRequest : class 
                    where TResponse : class
        {
            if (!String.IsNullOrWhiteSpace(authToken))
            {
                var authHeader = new Metadata.Entry("Authorization", "Bearer " + authToken);
                var headers = context.Options.Headers ?? new Metadata();
                if (!headers.Contains(authHeader))
                {
                    headers.Add(authHeader);
                    var options = context.Options.WithHeaders(headers);
                    context = new ClientInterceptorContext<TRequest, TResponse>(context.Method,
                        context.Host, options);
                }
            }
            return context;
        }
    }
}
