// Stand-in for a Dynamics CRM organization: it holds the logical names of its entities and answers
// RetrieveAllEntitiesRequest from them. Nothing else is served.
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace XrmToolBox
{
    public class Organization : IOrganizationService
    {
        private readonly string[] entityNames;

        public Organization(params string[] entityNames)
        {
            this.entityNames = entityNames;
        }

        /// <summary>
        /// Unlike a real organization service, this answers only RetrieveAllEntitiesRequest,
        /// ignores its EntityFilters and fills in only each LogicalName.
        /// </summary>
        public OrganizationResponse Execute(OrganizationRequest request)
        {
            if (!(request is RetrieveAllEntitiesRequest))
            {
                throw new NotSupportedException(request.RequestName);
            }

            var response = new RetrieveAllEntitiesResponse();
            if (entityNames.Length > 0)
            {
                response.Results["EntityMetadata"] = entityNames.Select(name => new EntityMetadata { LogicalName = name }).ToArray();
            }
            return response;
        }

        /// <summary>
        /// These throw where a real service would act on records.
        /// </summary>
        public Guid Create(Entity entity) { throw new NotSupportedException(); }
        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet) { throw new NotSupportedException(); }
        public void Update(Entity entity) { throw new NotSupportedException(); }
        public void Delete(string entityName, Guid id) { throw new NotSupportedException(); }
        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) { throw new NotSupportedException(); }
        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) { throw new NotSupportedException(); }
        public EntityCollection RetrieveMultiple(QueryBase query) { throw new NotSupportedException(); }
    }
}
