using System.Linq;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Data.Contract.Errors;
using velneNex.Umbrella.Business.Exceptions;

namespace velneNex.Umbrella.Services
{
    public static class CompositeBusinessExceptionExtensions
    {
        public static ErrorData[] ToData(this CompositeBusinessException collectionException)
        {
            // D'abord, on transforme la liste de BusinessException en liste de ErrorData, que l'on concatene.
            // Puis, on transforme le résultat en tableau, cast requis par le WCF.
            return collectionException.Items.SelectMany(exception => exception.ToData()).ToArray();
        }
    }

    public static class BusinessExceptionExtensions
    {
        /// <summary>
        /// The data is always created, then filled, in that order, and the entity-specific Fill
        /// runs after the common one.
        /// </summary>
        public static ErrorData[] ToData(this BusinessException exception)
        {
            // On crée d'abord l'erreur de données.
            // CreateData() peut retourner une classe dérivée d'ErrorData. Dans ce cas, on pourra la caster, 
            // et profiter de certaines propriété.
            ErrorData data = CreateData(exception);

            // Ensuite, on remplie les propriétés de notre error data.
            // Fill est surchargée, donc on va avoir une version spécifique selon le type d'erreur.
            Fill(exception, data);

            // Si l'erreur dérive d'une entity business exception, on aimerait caster en conséquence, et appeler la version de Fill correspondante.
            if (exception is EntityBusinessException)
            {
                // The cast is valid because CreateData returns an EntityErrorData for every
                // EntityBusinessException.
                Fill((EntityBusinessException)exception, (EntityErrorData)data);
            }

            // Finalement, on transforme d'un coup l'error data en tableau, afin de faciliter la compatibilité avec le WCF.
            return new[] { data };
        }

        public static ErrorData CreateData(BusinessException exception)
        {
            if (exception is EntityBusinessException)
            {
                return new EntityErrorData();
            }
            else
            {
                return new ErrorData();
            }
        }

        public static void Fill(BusinessException exception, ErrorData data)
        {
            data.Module = exception.Module;
            data.Operation = exception.Operation;
            data.Code = exception.Code;
            // Parameters are copied into ErrorParameterData records so that the array can be
            // serialized by WCF.
            data.Parameters = exception.Parameters.Select(x => new ErrorParameterData { Key = x.Key, Value = x.Value }).ToArray();
        }

        public static void Fill(EntityBusinessException exception, EntityErrorData data)
        {
            // With no entity, Key stays unset while Path is still copied.
            if (exception.Entity != null)
            {
                data.Key = new EntityKeyData{ Id = exception.Entity.Id, Version = exception.Entity.Version };
            }
            data.Path = exception.Path;
        }
    }
}
