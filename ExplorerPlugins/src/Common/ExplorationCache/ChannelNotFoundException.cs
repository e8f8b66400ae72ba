 /*
  * Defines a bare exception type with no message or extra data.
  */
 using System;

 namespace ExplorerPlugins.Common.ExplorationCache {
     public class ChannelNotFoundException : Exception {

         /// <summary>
         /// The only constructor takes no arguments, so no message or inner exception can be
         /// passed.
         /// </summary>
         public ChannelNotFoundException() { }
         
     }
 }
