/*
 * Declares generic WCF service contracts for saving and querying entity data with the Begin/End
 * asynchronous pattern. Each operation is a Begin method marked AsyncPattern paired with its End
 * method. The query contracts differ in their input: by id, all items, a paginated request, or a
 * criteria type. Save can return an array of ErrorData as a declared fault.
 */
#region

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Data.Contract.Errors;

#endregion

namespace velneNex.Umbrella.Services.Contract
{
  [ServiceContract]
  public interface IEntityService< TData >
  {
    /// <summary>
    /// Save failures reach the client as a typed fault carrying an array of ErrorData.
    /// </summary>
    [OperationContract( AsyncPattern = true )]
    [FaultContract( typeof (ErrorData[]) )]
    IAsyncResult BeginSave( EntityData< TData > data, AsyncCallback callback, object asyncState );

    /// <summary>
    /// The End method carries no OperationContract because WCF pairs it with its Begin method by
    /// name.
    /// </summary>
    EntityData< TData > EndSave( IAsyncResult result );
  }

  [ServiceContract]
  public interface IEntityQueryService< TData >
  {
    [OperationContract( AsyncPattern = true )]
    IAsyncResult BeginFind( Guid id, AsyncCallback callback, object asyncState );

    EntityData< TData > EndFind( IAsyncResult result );

    [OperationContract( AsyncPattern = true )]
    IAsyncResult BeginGetAll( AsyncCallback callback, object asyncState );

    EntityData< TData >[] EndGetAll( IAsyncResult result );

    [OperationContract( AsyncPattern = true )]
    IAsyncResult BeginGet( PaginatedRequestData options, AsyncCallback callback, object asyncState );

    PaginatedResponseData< TData > EndGet( IAsyncResult result );
  }

  /// <summary>
  /// This search returns a plain array, while the pagination contract below wraps its results in a
  /// paginated response.
  /// </summary>
  [ServiceContract]
  public interface IEntityQueryService< TCriteria, TData >
  {
    [OperationContract( AsyncPattern = true )]
    IAsyncResult BeginSearch( TCriteria criteria, AsyncCallback callback, object asyncState );

    EntityData< TData >[] EndSearch( IAsyncResult result );
  }

  [ServiceContract]
  public interface IEntityPaginationQueryService< TCriteria, TData >
  {
    [OperationContract( AsyncPattern = true )]
    IAsyncResult BeginSearch( TCriteria criteria, AsyncCallback callback, object asyncState );

    PaginatedResponseData< EntityData< TData > > EndSearch( IAsyncResult result );
  }
}
