/*
 * Service contract with one Load operation that takes nothing and returns nothing.
 */
#region

using System.ServiceModel;

#endregion

namespace velneNex.Umbrella.Services.Contract
{
  [ServiceContract]
  public interface IDataLoaderService
  {
    [OperationContract]
    void Load();
  }
}
