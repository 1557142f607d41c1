/* Interfaces definitions */


#pragma warning disable 1591	// Ignore lack of XML2X doc comment warnings

unsafe public struct sTelsalinInterfaces
{
    /// <summary>
    /// Structs default to sequential layout, so these pointers sit in declared order; reordering
    /// them changes what code reading this struct through a pointer sees.
    /// </summary>
    public ITelsalin*                     telsalin;
    public ITelsalinObjects*              objects;
    public ITelsalinMemoryManager*        memory;
    public ITelsalinTranslate*            trans;
    public ITelsalinSync*                 sync;
    public _RTL_CRITICAL_SECTION*       semap;
}

unsafe 				internal delegate int del__ToString(sTelsalinInterfaces* p0, void* p1, void* p2, LOCALP* p3);
unsafe 				internal delegate Pocket* del_delObjectToPock(sTelsalinInterfaces* p0, void* p1, int p2);
unsafe 				internal delegate void* del_delPockToType(sTelsalinInterfaces* p0, Pocket* p1, void* p2);

#pragma warning restore 1591	// Set warning back to default
