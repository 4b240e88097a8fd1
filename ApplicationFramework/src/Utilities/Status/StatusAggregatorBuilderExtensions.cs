/*
 * Fluent helpers that configure error handling on a status aggregator builder and return the same
 * builder so calls can be chained. Per-exception rules are stored as functions that turn an
 * exception into message text or null. The generic message, ignored exception types and display
 * window are set directly on the builder.
 */
namespace ApplicationFramework.Utilities.Status
{
   using System;

   public static class StatusAggregatorBuilderExtensions
   {
       public static IStatusAggregatorBuilder MessageBoxOnError<T>(this IStatusAggregatorBuilder builder, Func<T, bool> selector, string title, string message)
           where T : Exception
       {
           builder.ErrorActions.Add(e =>
               {
                   // The cast and selector run only after the type check passes; returning null
                   // means no match.
                   if( e is T && selector((T)e) )
                   {
                       return new ErrorMessageText
                           {
                               Title = title,
                               Message = message,
                           };
                   }
                   return  null;
               });
           return builder;
       }

       public static IStatusAggregatorBuilder GenericMessageBoxOnError(this IStatusAggregatorBuilder builder, string title, string message)
       {
           // Each call replaces the previously set generic message.
           builder.GenericMessage = new ErrorMessageText()
           {
               Title = title,
               Message = message,
           };
           return builder;
       }

       public static IStatusAggregatorBuilder IgnoreException<T>(this IStatusAggregatorBuilder builder)
           where T : Exception
       {
           builder.NoMessageBoxExceptions.Add( typeof(T) );
           return builder;
       }

       public static IStatusAggregatorBuilder DefaultErrorDisplayWindow(this IStatusAggregatorBuilder builder, TimeSpan window)
       {
           builder.DefaultErrorDisplayWindow = window;
           return builder;
       }
   }
}
