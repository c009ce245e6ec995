using System;
using System.Collections.Generic;
using EvneNo.Data;

namespace EvneNo.Console.Policies
{
    /// <summary>
    /// Provides access to the items of a policy list.
    /// </summary>
    /// <typeparam name="TItem">The type of the list item.</typeparam>
    public interface IPolicyItemsService<TItem>
    {
        /// <summary>
        /// Loads a page of the policy list items.
        /// </summary>
        /// <param name="db">The database access object.</param>
        /// <param name="info">The data request parameters.</param>
        /// <param name="policyId">The policy ID.</param>
        /// <returns>The requested page of items.</returns>
        PagedDataResult<TItem> LoadData(IDb db, DataRequestParams info, Guid policyId);

        /// <summary>
        /// Creates a reader used to create or edit an item.
        /// </summary>
        /// <param name="db">The database access object.</param>
        /// <param name="item">The item.</param>
        /// <param name="policyId">The policy ID.</param>
        /// <param name="create"><c>true</c> to create a new item, <c>false</c> to edit an existing one.</param>
        /// <returns>The data row reader.</returns>
        DataRowReader CreateEditReader(IDb db, TItem item, Guid policyId, bool create);

        /// <summary>
        /// Updates or creates an item.
        /// </summary>
        /// <param name="policyId">The policy ID.</param>
        /// <param name="item">The item.</param>
        /// <param name="createNew"><c>true</c> to create a new item.</param>
        /// <returns>The item ID or null.</returns>
        long? Update(Guid policyId, TItem item, bool createNew);

        /// <summary>
        /// Removes the items.
        /// </summary>
        /// <param name="ids">The item IDs.</param>
        /// <param name="policyId">The policy ID.</param>
        void Remove(List<long> ids, Guid policyId);
    }

    /// <summary>
    /// Provides access to the cloud storage items of a policy.
    /// </summary>
    public interface IPolicyCloudStorageService : IPolicyItemsService<CloudStorageItem>
    {
        /// <summary>
        /// Loads the cloud providers.
        /// </summary>
        /// <param name="db">The database access object.</param>
        /// <param name="providerIds">The provider IDs or null for all.</param>
        /// <returns>The list of providers.</returns>
        List<CloudProvider> LoadProviders(IDb db, List<Guid> providerIds = null);

        /// <summary>
        /// Imports items from an uploaded file.
        /// </summary>
        /// <param name="fileId">The file ID.</param>
        /// <param name="policyId">The policy ID.</param>
        /// <returns><c>true</c> if imported, <c>false</c> otherwise.</returns>
        bool Import(Guid fileId, Guid policyId);
    }

    /// <summary>
    /// Provides access to the custom folder items of a policy.
    /// </summary>
    public interface IPolicyCustomFoldersService : IPolicyItemsService<CustomFolderItem>
    {
        /// <summary>
        /// Imports items from an uploaded file.
        /// </summary>
        /// <param name="fileId">The file ID.</param>
        /// <param name="policyId">The policy ID.</param>
        /// <param name="user">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns><c>true</c> if imported, <c>false</c> otherwise.</returns>
        bool Import(Guid fileId, Guid policyId, string user, string password);
    }

    /// <summary>
    /// Provides access to the exchange server items of a policy.
    /// </summary>
    public interface IPolicyExchangeServersService : IPolicyItemsService<ExchangeServerItem>
    {
        /// <summary>
        /// Loads the servers configuration.
        /// </summary>
        /// <param name="db">The database access object.</param>
        /// <param name="resetPassword">Whether the password is reset.</param>
        /// <param name="serverIds">The server IDs or null for all.</param>
        /// <returns>The list of server configurations.</returns>
        List<ExchangeServerConfig> LoadServersConfiguration(IDb db, bool resetPassword, List<int> serverIds = null);

        /// <summary>
        /// Updates the servers configuration.
        /// </summary>
        /// <param name="list">The list of server configurations.</param>
        void UpdateServersConfiguration(List<ExchangeServerConfig> list);
    }

    /// <summary>
    /// Provides access to the remote computer items of a policy.
    /// </summary>
    public interface IPolicyRemoteComputersService : IPolicyItemsService<RemoteComputerItem>
    {
        /// <summary>
        /// Changes the order of an item.
        /// </summary>
        /// <param name="id">The item ID.</param>
        /// <param name="increase"><c>true</c> to move the item up.</param>
        /// <param name="policyId">The policy ID.</param>
        void ChangeOrder(long id, bool increase, Guid policyId);
    }

    /// <summary>
    /// Provides access to the SharePoint site items of a policy.
    /// </summary>
    public interface IPolicySharePointSitesService : IPolicyItemsService<SharePointSiteItem>
    {
        /// <summary>
        /// Imports items from an uploaded file.
        /// </summary>
        /// <param name="fileId">The file ID.</param>
        /// <param name="policyId">The policy ID.</param>
        /// <param name="user">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns><c>true</c> if imported, <c>false</c> otherwise.</returns>
        bool Import(Guid fileId, Guid policyId, string user, string password);
    }

    /// <summary>
    /// Provides access to the web site items of a policy.
    /// </summary>
    public interface IPolicyWebSitesService : IPolicyItemsService<WebSiteItem>
    {
    }

    /// <summary>
    /// Provides access to the database items of a policy.
    /// </summary>
    public interface IPolicyDatabasesService : IPolicyItemsService<DatabaseItem>
    {
    }
}
