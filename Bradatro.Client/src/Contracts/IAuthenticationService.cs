/*
 * Contract for the signed-in identity: Identity emits logins, CurrentIdentity holds the present
 * one, and RestoreIdentity, SignIn and SignOut report their outcome as a bool.
 */
using System;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using Bradatro.Entities;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Web.Query;

namespace Bradatro.Client.Contracts
{
    public interface IAuthenticationService
    {
        IObservable<BradatroLogin> Identity { get; }
        BradatroLogin CurrentIdentity { get; }
        IAsyncValue<bool> RestoreIdentity();
        IAsyncValue<bool> SignIn(string username, string password);
        IAsyncValue<bool> SignOut();
    }
}
