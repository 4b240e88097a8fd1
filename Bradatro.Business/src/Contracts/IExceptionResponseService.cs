/*
 * Declares the mapping from any Exception to a BradatroErrorResponse for the user.
 */
using System;
using Bradatro.Entities;

namespace Bradatro.Business.Contracts
{
    public interface IExceptionResponseService
    {
        BradatroErrorResponse GetUserReadableErroMessage(Exception exception);
    }
}
