/*
 * Business error tied to an entity and a path. Each setter stores its value and mirrors it into
 * Parameters under a fixed key, so the details also travel as strings.
 */
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Business.Exceptions
{
    public class EntityBusinessException : BusinessException
    {
        #region Constructors
        public EntityBusinessException()
        {
        }
        public EntityBusinessException( string message ) : base(message)
        {
        }

        #endregion

        #region Entity and Path

        private Entity entity;

        public Entity Entity
        {
            get { return entity; }
            set
            {
                entity = value;

                // Only the entity's runtime type name is recorded, or the text NULL when the
                // entity is cleared.
                Parameters["EntityBusinessException.Entity"] = entity == null ? "NULL" : entity.GetType().FullName;
            }
        }

        private string path;

        public string Path
        {
            get { return path; }
            set
            {
                path = value;

                Parameters["EntityBusinessException.Path"] = path;
            }
        }

        #endregion
    }
   
}
