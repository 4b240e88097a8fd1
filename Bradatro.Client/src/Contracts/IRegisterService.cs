/*
 * Contract for creating an account from profile details, returning the resulting user wrapped in
 * an EntityQueryResponse.
 */
using System;
using velneNex.Umbrella;
using Bradatro.Entities;

namespace Bradatro.Client.Contracts
{
    public interface IRegisterService
    {
        IAsyncValue<EntityQueryResponse<BradatroUser>> Register(string username, string password, string email, DateTime birthDate, string gender, string country, string firstName, string lastName);
    }
}
