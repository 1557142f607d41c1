/*
 * Bridges an APL interpreter's native structures (tagNET_FROM_APL blocks, Pockets, LOCALP slots,
 * byte strings) and CLR reflection. Objects cross the boundary as GCHandle pointers: SaveObject
 * creates them and GetSavedObject resolves them. Most methods therefore take void* handles, look
 * up the saved overload arrays, arguments or types, act on them, and return new handles or
 * Pockets. The invocation entry points consume and clear their argument handles before the call,
 * copy by-ref values back, and report failures into the same block instead of throwing. Other
 * helpers filter member lists, locate types in assembly arrays, write descriptions into caller
 * buffers, and decode Pocket character data according to its element type.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Security.Policy;
using TelsalinNet;
using Telsalin;

unsafe partial class Module1{

   /// <summary>
   /// StringToHGlobal makes a temporary unmanaged copy of s, gstrcpy copies it into buf, and the
   /// temporary is then freed. No length is passed, so buf must already be large enough for the
   /// whole string.
   /// </summary>
   internal static  void StringToBuf(string s, byte*buf){
     byte*abuf=StringToHGlobal(s);
     gstrcpy(buf,abuf);
     FreeHGlobal(abuf);
   }

    /// <summary>
    /// Resolves the handles in from_apl to the argument array, the overload array (indexed by
    /// method_indx), the target object and the by-ref holders, then runs either a constructor or a
    /// method. It always returns 0. The outcome is carried in from_apl: Result and hnd_ret on
    /// success, or the error text ReportException writes on failure.
    /// </summary>
    internal static int _InvokeMethodMatch(sTelsalinInterfaces *sdyalog, tagNET_FROM_APL* from_apl) {
      System.Reflection.MethodBase[] methods=null;
      System.Reflection.MethodBase   m =null;
      object result=null;
      object obj=null;
      object[] args=null;
      System.Type[] ptypes=null;
      System.Reflection.ParameterInfo[] pinfos=null;
      void*ByRefObject;
      System.Exception e=null;
      System.Reflection.MethodInfo mi=null;
      System.Reflection.MethodInfo baseMethod=null;
      string name=null;
      ByRef[] byrefs=null;

       try{
        args=(object[])GetSavedObject((from_apl->Args));
        methods=(System.Reflection.MethodBase[])GetSavedObject((from_apl->Method));
        m=methods[from_apl->method_indx];

        obj=GetSavedObject((from_apl->Thing));
        ByRefObject=(from_apl->ByRef);
       byrefs=(ByRef[])GetSavedObject(ByRefObject);

        // The Args and ByRef handles are released and cleared before the call, while the local
        // args and byrefs keep the objects alive. The caller must not reuse those handles
        // afterwards, even if the call fails. The Method handle is left in place here.
        DeleteSavedObject((from_apl->Args));  (from_apl->Args)=null;
        DeleteSavedObject((from_apl->ByRef));  (from_apl->ByRef)=null;
        (from_apl->hnd_ret)=null/*0-IsEmpty*/;
        name=m.DeclaringType.ToString();
       // Delegate types are built by CreateDelegate, which receives sdyalog; other types go
       // through ConstructorInfo.Invoke. A constructed object is always marked as a handle.
       if(Utils.IsConstructor(m)){

           if(IsDelegate(m.DeclaringType)!=0){
               result=CreateDelegate(sdyalog,m.DeclaringType,args);
           }else{
               result=((System.Reflection.ConstructorInfo)m).Invoke(args);
           }
                        (from_apl->hnd_ret) = (void*)1/*1-IsHandle*/;
       }else {

   
           // When baseclass is set, the call is redirected to the method on the same declaring
           // type whose name is "$BASE" plus the original name, with the same parameter types. For
           // example, Foo(int,string) becomes $BASEFoo(int,string). If GetMethod finds nothing, m
           // is null, the Invoke below throws, and the catch reports the error.
           if((from_apl->baseclass)!=null) {
               pinfos=m.GetParameters();
               ptypes=new Type[pinfos.Length];
               int i;
               for(i=0;i<ptypes.Length;i++)
                   ptypes[i]=pinfos[i].ParameterType;
               name="$BASE"+m.Name;
               baseMethod=m.DeclaringType.GetMethod(name,ptypes);
               m=baseMethod;
           }
           // Invoke ignores obj when the method is static.
           result=((MethodInfo)m).Invoke(obj,args);
           // A null result leaves hnd_ret empty. Otherwise should_save_object, given the method
           // and the address of RetValue, decides whether hnd_ret becomes 1 or 0.
           if(result!=null)
               from_apl->hnd_ret = should_save_object(result,mi = (MethodInfo)m,&from_apl->RetValue)?(void*)1 : (void*)0 /* IsHandle */; 
       }
 
        // This tests the saved ByRef pointer rather than the field, because the field was cleared
        // above. FillByRefs copies the values the callee wrote into args back into the by-ref
        // holders.
        if(ByRefObject!=null)
           FillByRefs(byrefs, args);         
      
        // SaveObject is also called when result is null, for example after a void method.
        from_apl->Result=SaveObject(result);
          

       }   
       catch(System.Exception ex){
          // Nothing is rethrown, so the caller learns of the failure only from from_apl.
          e=ex;
          ReportException(e,(from_apl)); /*write error message to tagNET_TO_APL, which is 
				        		   returned to possible APL                     */
       }
       return 0;
    }    

    /// <summary>
    /// Follows the same flow as _InvokeMethodMatch for property accessors, without the constructor
    /// and base-class branches. It also releases and clears the Method handle.
    /// </summary>
    internal static int _InvokePropMatch(sTelsalinInterfaces *sdyalog, tagNET_FROM_APL* from_apl) {
      System.Reflection.MethodBase[] methods=null;
      System.Reflection.MethodBase   m =null;
      object result=null;
      object obj=null;
      object[] args=null;
      void*ByRefObject;
      Telsalin.ByRef[] byrefs=null;
      System.Exception e=null;
      System.Reflection.MethodInfo mi;
       try{
        
        args=(object[])GetSavedObject((from_apl->Args));
        methods=(System.Reflection.MethodBase[])GetSavedObject((from_apl->Method));
        m=methods[from_apl->method_indx];

        obj=GetSavedObject((from_apl->Thing));
        ByRefObject=(from_apl->ByRef);
       byrefs=(ByRef[])GetSavedObject(ByRefObject);

        DeleteSavedObject((from_apl->Args));  (from_apl->Args)=null;
        DeleteSavedObject((from_apl->ByRef));  (from_apl->ByRef)=null;
        DeleteSavedObject((from_apl->Method));  (from_apl->Method)=null;
        (from_apl->hnd_ret)=null/*0-IsEmpty*/;
         
        // The cast to MethodInfo on the next line assumes the selected entry is a method, not a
        // constructor.
        result=m.Invoke(obj,args);
        if(result!=null)
        from_apl->hnd_ret = should_save_object(result,mi = (MethodInfo)m,&from_apl->RetValue)?(void*)1 : (void*)0 /* IsHandle */;
        if(ByRefObject!=null)
           FillByRefs(byrefs, args);         
      
        from_apl->Result=SaveObject(result);
          

       }   
       catch(System.Exception ex){
          e=ex;
          ReportException(e,(from_apl)); /*write error message to tagNET_TO_APL, which is 
				        		   returned to possible APL                     */
       }
       return 0;
    }     
    

    /// <summary>
    /// Returns the name of the first entry in a saved overload array. It returns null if the handle
    /// resolves to null, if the array is empty (the exception is caught), or if the object is not a
    /// MethodBase array.
    /// </summary>
    unsafe internal static string MethodName(void* methods){
      System.Reflection.MethodBase[] m=null;
      try{
        m=(System.Reflection.MethodBase[])GetSavedObject(methods);
        if(m!=null)
          return(m[0].Name);
      }catch(System.Exception e){}
       return(null);
    }

    /// <summary>
    /// Uses only the first entry of the saved FieldInfo array. PockToType converts the Pocket in
    /// args to the field's type, and SetValue stores it. On failure the inner exception is
    /// unwrapped. With a thread map, the thread is aborted for a ThreadAbortException and any other
    /// error is recorded on the map; in both cases the method returns 0. Without a map, the result
    /// of ReturnException is returned.
    /// </summary>
    internal static int _SetField(sTelsalinInterfaces *sdyalog,void*handle,void*method,LOCALP*args,ThreadMap *map){//2.71
       Object obj=null;
       Object value=null;
       System.Reflection.FieldInfo[] fi=null;
       System.Exception e=null;
      try{
        obj=GetSavedObject(handle);//2.71
        fi=(System.Reflection.FieldInfo[])GetSavedObject(method);//2.71
        value=PockToType(sdyalog,*(Pocket**)args,-1, fi[0].FieldType);
        fi[0].SetValue(obj,value);
       }catch(System.Exception ex){
          e=ex;
          e=GetInnerException(e);
          if(map!=null){
            if(Utils.IsThreadAbortException(e))
             SyncAbortThread(map);     
            else
             SetRequestException(map,e);
           }else{
         return(ReturnException(sdyalog,e));
          }
      }
    return(0);   
    }
                              

    //-------------------------------------------
    // Handling Events
    //-------------------------------------------
    unsafe internal static int _SetEventHandler(sTelsalinInterfaces *sdyalog,System.Type t,Object o,
				    int idx,System.Collections.Hashtable events,
				    int inst,int cls,byte*name,byte*fn){//2.71
      string evtname=null,funname=null;
      // Both names arrive as null-terminated byte strings. A null pointer becomes a null string
      // rather than an empty one.
      evtname=name!=null? new string((sbyte*)name):null;//2.71
      funname=fn!=null ? new string((sbyte*)fn):null;//2.71
      return(AddEventHandler(sdyalog,t,o,idx,events,inst,cls,evtname,funname));      
    }//AddEventHandler

    //Exported functions
    internal static System.Reflection.MethodInfo[] FindMethods(System.Type t,System.Reflection.BindingFlags binding,string name){
     // Type.FilterName compares each member name with name. The `as` conversion below stores null
     // for any match that is not a MethodInfo.
     System.Reflection.MemberInfo[] m=null;
     System.Reflection.MethodInfo[] methods=null;
     int i;
     m=t.FindMembers(System.Reflection.MemberTypes.Method,
                     binding,
                     System.Type.FilterName,name);
     methods=new System.Reflection.MethodInfo[m.Length];
     /*Can't use .CopyTo because we don't know if it's a _constructor*/
     for(i=0;i<m.Length;i++)
         methods[i]=m[i] as System.Reflection.MethodInfo;
     return(methods);
    }

   /// <summary>
   /// Makes two passes, counting first and then filling, so the result is sized exactly. For
   /// example, three public overloads named which, two of them returning int, with target int, give
   /// an array of those two. Type.Equals requires the exact return type, so a method returning a
   /// base or derived type is excluded.
   /// </summary>
   unsafe internal static System.Reflection.MethodInfo[] FindMethodsReturning(byte*which,System.Type t,System.Type target){
    int i,j,cnt=0; 
    System.Reflection.MethodInfo[] m=null;
    System.Reflection.MethodInfo[] matches=null;
    m=FindMethods(t,System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.Instance |System.Reflection.BindingFlags.Static,new string((sbyte*)which));//2.71
    for(i=0;i<m.Length;i++){
      if(m[i].ReturnType.Equals(target)){
            cnt++;  
      }
    }  
    matches=new System.Reflection.MethodInfo[cnt];
    for(i=0,j=0;i<m.Length;i++){
      if(m[i].ReturnType.Equals(target)){
            matches[j]=m[i];
            j++;
      }
    }  
     return(matches);
    }
    
   /// <summary>
   /// Returns the number of public events, instance or static, with this name; 0 means it is not an
   /// event.
   /// </summary>
   unsafe static internal int _IsEvent(System.Type t,byte*name){
     System.Reflection.MemberInfo[] m=null;
     string n=null;
     n=new string((sbyte*)name);//2.71
     m=t.FindMembers(System.Reflection.MemberTypes.Event,
                     System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static,
                     System.Type.FilterName,n);
     return(m.Length);
   }

   /// <summary>
   /// Removes inherited members hidden by a member with the same ToString() signature declared on a
   /// more derived type. Entries declared on t itself are never removed. Example: for [Base.Foo(),
   /// Derived.Foo()] with t = Derived, Base.Foo is dropped and the result is [Derived.Foo]. mInfo
   /// is modified in place: removed entries are set to null.
   /// </summary>
   internal static System.Reflection.MemberInfo[] CheckBaseClasses(System.Type t, System.Reflection.MemberInfo[] mInfo){
    int i,j,k,cnt;
    System.Reflection.MemberInfo[] _mInfo=null;

    cnt=mInfo.Length;
    for(i=0;i<mInfo.Length;i++){
      if(mInfo[i]!=null && !mInfo[i].DeclaringType.Equals(t)){
        for(j=0;j<mInfo.Length;j++){
          if(i!=j && mInfo[j]!=null && mInfo[i]!=null && 0==string.Compare(mInfo[i].ToString(),mInfo[j].ToString()))
			if(mInfo[j].DeclaringType.IsSubclassOf(mInfo[i].DeclaringType))
			{
				// Once mInfo[i] is null, the guard above stops any further match for it, so cnt
				// drops only once per removed entry.
				mInfo[i]=null;
				cnt--;
			}
        }
      } 
    }   

    _mInfo=new System.Reflection.MemberInfo[cnt];
    for(k=0,i=0;i<mInfo.Length;i++)
      if(mInfo[i]!=null){
        _mInfo[k]=mInfo[i];
        k++;
      }
    return(_mInfo);
  }


  /// <summary>
  /// Returns 1 for members to hide from listings. These are names starting with "$", which include
  /// the $BASE methods that _InvokeMethodMatch calls, and methods flagged IsSpecialName, such as
  /// property accessors, event add/remove methods and operators. Constructors have MemberType
  /// Constructor and so never reach the special-name test.
  /// </summary>
  internal static int Bin(System.Reflection.MemberInfo item){

    System.Reflection.MethodBase mbase=null;
    if(item.Name.StartsWith("$"))
	{
      return(1);
	}
    if(item.MemberType== System.Reflection.MemberTypes.Method){
      mbase=item as System.Reflection.MethodBase;
      if(mbase.IsSpecialName)
	    {
				return(1);
	   }
    }
     return(0);
 
  }  
 
  /// <summary>
  /// Copies the entries that Bin keeps into an exactly sized array in their original order, again
  /// using a count pass and then a fill pass.
  /// </summary>
  internal static System.Reflection.MemberInfo[] BinUnwanteds(System.Reflection.MemberInfo[] Old){
    int i,k,cnt=0;
    System.Reflection.MemberInfo[] New=null;

    for(i=0;i<Old.Length;i++){
     if(0== Bin(Old[i])){
       cnt++;     
      }
    } 
    New=new System.Reflection.MemberInfo[cnt];
    for(i=0,k=i;i<Old.Length;i++){
      if(0== Bin(Old[i])){
        New[k]=Old[i];
        k++;
      }
    }
    return New;
  }

   // Default Property Handling

   unsafe internal static void _GetDefaultProperty(sTelsalinInterfaces *sdyalog, object o, System.Type t, LOCALP*lp) {
      string dp=null;
      System.Reflection.PropertyInfo pi=null;
      object value=null;
      // lp is written only when a default property exists and its value is read. Otherwise lp is
      // left untouched, and any exception from the lookup or the read is swallowed.
      dp=Utils.FindDefaultProperty(t);
      try{
      if(dp!=null){
         pi=t.GetProperty(dp);
         if(pi!=null){
            value=pi.GetValue(o,null);
            *(Pocket**)lp=ObjectToPock(sdyalog,value);
         }
      }
      }catch(System.Exception e){}   
   }

    /// <summary>
    /// Mirrors _GetDefaultProperty, but exceptions go through ReturnException. A missing default
    /// property or a failed lookup still returns 0 without writing anything.
    /// </summary>
    unsafe internal static int _SetDefaultProperty(sTelsalinInterfaces *sdyalog, object o, System.Type t, LOCALP*lp) {
      string dp=null;
      System.Reflection.PropertyInfo pi=null;
      object val=null;
      dp=Utils.FindDefaultProperty(t);
      try{
      if(dp!=null){
         pi=t.GetProperty(dp);
         if(pi!=null){
            val=PockToObject(sdyalog, *(Pocket**)lp);
            pi.SetValue(o,val,null);
         }
      }
      }catch(System.Exception e){ return ReturnException(sdyalog, e); }
      return 0;
    }
   ///////////////////////////////////////////////////////////////////////////////////////////////

  internal static int InitBridge(int sdyalog,byte*name,void**idomain){//2.71
    return(_InitBridge(sdyalog,name,idomain));  
  }

    static void _ExitApplication(int n) {
        // Terminates the process with exit code n; control does not come back.
        System.Environment.Exit(n);
    }

    internal static void ExitApplication(int n) {
        _ExitApplication(n);
    }

    /// <summary>
    /// DeleteSavedObject both releases the handle and returns the domain, which is then unloaded.
    /// Returns 1 and clears *domain on success. Returns 0 when *domain is null or any step throws.
    /// </summary>
    internal static unsafe int BinAppDomain(int*sdyalog,void**domain) {
        int ret = 0;
        AppDomain ad=null;
        if (*domain != null) {
            try {
                ad = (AppDomain)DeleteSavedObject(*domain);
                AppDomain.Unload(ad);
                *domain = null;
                ret = 1;
            }
            catch (System.Exception) {
            }
        }
        return ret;
    }

    /// <summary>
    /// Writes "TypeName", or with full set "TypeName:'description'", into cp as a zero-terminated
    /// string limited to len bytes. Returns 1 if the handle resolves, and 0 otherwise, with nothing
    /// written. The description comes from obj.ToString(), or from the inner exception's message if
    /// ToString throws. It is omitted when it equals the type name.
    /// </summary>
    unsafe internal static int _GetDesc(void*handle,void*type, byte *cp, int len,int full){
      Object obj=null;
      Type t=null;
      string description=null;
      string type_desc=null;
      byte *p;
      int n;
      byte*sbuf;
      obj=GetSavedObject(handle);//2.71

      
      if(obj!=null){
	t=GetSavedType(obj,type); /*2.71 added type */
      type_desc=t.ToString();
      // One byte is reserved for the terminator. The later "len>6" test and the "len-6" limit
      // cover the ":" and the quote before the text, the closing quote and a possible "...", none
      // of which decrement len.
      len--;
      sbuf=StringToHGlobal(type_desc);
      n=(len < type_desc.Length) ? len: type_desc.Length;
      memmove(cp, sbuf,(uint)n);
      cp+=n;
      len-=n;
    if(full!=0){
	try{
	description=obj.ToString();
	}
	catch(System.Exception e){
	e=GetInnerException(e);//2.71
	description=e.Message;
	}
      //Added null test
      if(description!=null && len>6 && 0 != string.Compare(description,type_desc)){ // and write ": 'description' len is an int
      
      // description is the description of the actual object	
      p=StringToHGlobal(description);
      *((sbyte*)cp)=(sbyte)':';
      cp++;
      *((sbyte*)cp)=(sbyte)'\'';
      cp++;
      n=(len < description.Length) ? len: description.Length;
	// Worked example: len=40 and a 25-character type name leave len=14 after the first copy. A
	// 16-character description gives n=14, which is more than 8, so 8 characters plus "..." are
	// written. The total is 25+2+8+3+1+1 = 40 bytes.
	if(n>len-6){
	memmove(cp,p,(uint)(len-6));      
	cp+=(len-6);
	*((sbyte*)cp)=(sbyte)'.';cp++;
	*((sbyte*)cp)=(sbyte)'.';cp++;
	*((sbyte*)cp)=(sbyte)'.';cp++;
	}else{
	memmove(cp,p,(uint)n);      
	cp+=n;
        }
      *((sbyte*)cp)=(sbyte)'\'';
      cp++;
    
    FreeHGlobal(p);
      }
      }
      *((sbyte*)cp)=0;
      cp++;
    FreeHGlobal(sbuf);
    return(1);
    }
    else{
    return(0);
    }
      }


    /// <summary>
    /// Searches the assemblies in order and returns the first match. Null entries are skipped.
    /// Assembly.GetType needs the namespace-qualified name. Returns null if nothing matches.
    /// </summary>
    internal static Type _IsType(Assembly[] Assemblies, string s){
    int j;
    Type typ=null;
     for(j=0;j<Assemblies.Length;j++){
       if(Assemblies[j]!=null){
		   typ=Assemblies[j].GetType(s);//2.71
		   if(typ != null) goto found;
       }
     }
found:;
    return(typ);

    }
     
   /// <summary>
   /// Returns null for a null handle, an empty name, or any exception, for example when the handle
   /// does not hold an Assembly array.
   /// </summary>
   unsafe  internal static Type _IsType(void* ass,string s){//2.71	
    Type typ=null;
    Object o=null;
    System.Reflection.Assembly[] Assemblies=null;
     try{ 
      o=GetSavedObject(ass);//2.71
     if(ass!=null && s.Length != 0 ) {
       Assemblies=(System.Reflection.Assembly[])GetSavedObject(ass);
       return(_IsType(Assemblies,s));//2.71
     }
    }catch(System.Exception e){}
    return(typ);

    }
   unsafe  internal static Type _IsType(void*ass,byte*cp){                 
    string s=null;
    s=new string((sbyte*)cp);
    return(_IsType(ass,s));//2.71
   }

   /// <summary>
   /// Converts the null-terminated byte name and searches the given array directly, without a
   /// handle lookup.
   /// </summary>
   unsafe internal static Type _IsType(System.Reflection.Assembly[] Assemblies,byte*cp){
    string searchfor=null;
    searchfor=new string((sbyte*)cp);
    return(_IsType(Assemblies,searchfor));//2.71

   }

   /// <summary>
   /// Decodes the message, stack and source with AVToString. Each must be a zero-terminated AV byte
   /// string. The new exception is returned as a saved handle.
   /// </summary>
   unsafe internal static void* _CreateTelsalinException(int error,byte*msg,byte*stack,byte*source){
    TelsalinNet.TelsalinException exception=null;
    exception=new TelsalinNet.TelsalinException(error,
                                  AVToString(msg),
                                  AVToString(stack),
                                  AVToString(source));
    return(SaveObject(exception));              

   }

// Create a CLR throwable object loaded with Telsalin specific information
   unsafe internal static void* _CreateException(LOCALP*lp){
     System.Exception e=null;
     string msg=null;     
     
     // PockToString returns null for non-character Pockets, in which case the exception gets its
     // default message.
     msg=PockToString(*(Pocket**)lp);
    
    e=new System.Exception(msg);
    return(SaveObject(e));              
  
   }


   internal static void _BridgeStop() {
   }

    /// <summary>
    /// Loads the file by path with LoadFrom and optionally passes it to ReadAssembly. A failure
    /// inside ReadAssembly is swallowed and still returns 1, because ass is already set.
    /// </summary>
    unsafe internal static int _LoadAssembly(sTelsalinInterfaces* sdyalog,byte *file,int read) {
      Assembly ass=null;
      string file_name=null;
     try{
      file_name=new string((sbyte*)file);
      ass = Assembly.LoadFrom(file_name);
      if(ass!=null && read!= 0) {
          ReadAssembly(sdyalog,ass);
      }
     }catch(System.Exception e) {
     }

     return(ass!=null ?1:0);
    }

    /// <summary>
    /// Compares only file names, ignoring case, so a path ending in Foo.DLL matches an assembly
    /// whose CodeBase ends in foo.dll. Assemblies whose CodeBase throws are skipped. The first
    /// match wins.
    /// </summary>
    internal static Assembly FindAssemblyByFileName(Assembly[] all,string name){
      int i;
      Assembly match=null;
      string codebase=null;
      string fname=null;

      fname=Path.GetFileName(name);
      for(i=0;i<all.Length;i++) { //Changed 57.7
       try{
         codebase = Path.GetFileName(all[i].CodeBase);
         if(0== string.Compare(fname, codebase,true)){
           match = all[i];
           goto found;
         }
       }catch(System.Exception e){}
      }
      found: ;
      return(match);

    }

   internal static unsafe void* _GetBaseImplementation(sTelsalinInterfaces* sdyalog, void* handle, void* type) {//2.71
    Type t=null;
    // A null saved type, or a type with no base, passes null to SaveObject.
    t=GetSavedType(GetSavedObject(handle),type);//2.71
    if(t!=null) t=t.BaseType;
    return(SaveObject(t));//2.71


    }



   /// <summary>
   /// Returns the type from the first assembly in the current domain that defines name, in
   /// GetAssemblies order, or null.
   /// </summary>
   internal static Type GetTypeFromCurrentDomain(string name) {
    int i;
    System.Type t=null;
    System.Reflection.Assembly[] assemblies=null;
    AppDomain ad=AppDomain.CurrentDomain;
    assemblies = ad.GetAssemblies();
    for (i=0; i<assemblies.Length; i++) {
        t=assemblies[i].GetType(name);
        if (t!=null) goto found;
    }
    found: ;
    return(t);
   
   }
    
   internal static int _Compact() {
        // Forces a full collection and always reports 1.
        GC.Collect();
        return(1);
    }

    //Exported functions
    unsafe internal static int AddEnum(sTelsalinInterfaces *sdyalog, LOCALP* args, void* hl, void* hr, LOCALP* rslt) {
      object l=null;
      object r=null;
      Type tl=null;
      object o=null;
      Type tr=null;
      if(hl!=null && hr!=null){
	     l=GetSavedObject(hl);
         r=GetSavedObject(hr);
         
	     tl=l.GetType();
	     tr=r.GetType();
	     if(tl.Equals(tr) && tl.IsEnum){
	       int newValue = System.Convert.ToInt32(l) | System.Convert.ToInt32(r);
	       o=Enum.ToObject(tl,newValue);
	       *((Pocket**)(rslt))=ObjectToPock(sdyalog,o);
	       return 1;
	     }
       }
     return 0;
    }

    /*2.71 changed prototype*/
    unsafe internal static int RunBinaryOperator(sTelsalinInterfaces *sdyalog, LOCALP *args, void *hl, void *hr, LOCALP *rslt, byte *name, int fn){
     object o=null;
      o=_RunOperator(sdyalog, args, hl, hr, name, fn);//2.71
       *((Pocket **)rslt)=ObjectToPock(sdyalog, o);
       return(o!=null? 1:0);
          
    }
     /*2.71 changed prototype*/
    unsafe internal static int RunBoolOperator(sTelsalinInterfaces *sdyalog, LOCALP *args, void *hl, void *hr, LOCALP *rslt, byte *name, int fn){
     object o=null;
     o=_RunOperator(sdyalog, args, hl, hr, name,fn );//2.71
     *((Pocket **)rslt)=ObjectToPock(sdyalog, o);
     return(o!=null? 1:0);
    }
   
internal static void _InSysError(){
  // Breaks into an attached debugger.
  System.Diagnostics.Debugger.Break();

}

   //2.71 New
   unsafe static internal void *_GetMyType(sTelsalinInterfaces* sdyalog, void* ptype, void* ass, byte* name){
    Type t=null;
    string typeName=null;
    System.Type pt=null;//parent
    typeName=new string((sbyte*)name);//2.71
    // With a parent type handle, the name is looked up with GetNestedType, which finds public
    // nested types by simple name. Otherwise the saved assembly array is searched. A failed lookup
    // saves null.
    if(ptype != null /*2.71 add nest test*/ ){
      pt=(System.Type)GetSavedObject(ptype);//2.71
      t=pt.GetNestedType(typeName);
    }else{
      t=_IsType(ass,typeName);//2.71 handles dot notation
    }

    return(SaveObject(t));//2.71
   }
   


    /// <summary>
    /// Returns a new array holding every entry of all followed by every entry of some; neither
    /// input is changed.
    /// </summary>
    internal static Type[] AppendTypes(Type[] all, Type[] some) {
        int i, j;
        Type[] result=new Type[all.Length+some.Length];
        for (i = 0; i < all.Length; i++) {
           result[i]=all[i]; 
        }
        for (j = 0; j < some.Length; j++, i++) {
            result[i] = some[j];
        }
        return(result);
    }

   /// <summary>
   /// Builds the result only from the first method found with this name, public or not. 0x8000 is
   /// set for virtual, 0x40 for static and 0x1 for public. For example, a public static method
   /// gives 0x41. If no method has the name, the result is 0.
   /// </summary>
   unsafe internal static uint _GetMemberFlags(void* type, byte* name, uint nlen) {
      uint rc=0;
      string name_str=null;
      Type t=null;
      System.Reflection.MemberInfo[] m=null;
      System.Reflection.MethodBase[] mb=null;
      name_str=AVToString(name, nlen);
      t=(System.Type)GetSavedObject(type);//2.71
      m=t.FindMembers(
                      System.Reflection.MemberTypes.Method,
                      System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static,
                      System.Type.FilterName,name_str);

        if (m.Length > 0) {
            mb = System.Array.ConvertAll(m, x => (System.Reflection.MethodBase)x);
            if ((mb[0].Attributes & System.Reflection.MethodAttributes.Virtual) != 0) {
                rc |= 0x8000;
            }
            if ((mb[0].Attributes & System.Reflection.MethodAttributes.Static) != 0) {
                rc |= 0x40;
            }
            if ((mb[0].Attributes & System.Reflection.MethodAttributes.MemberAccessMask) == System.Reflection.MethodAttributes.Public) {
                rc |= 0x1;
            }
        }

        return(rc);
   
    }
                        

/// <summary>
/// Finds a public instance method with this name on the interface, then looks on the class for a
/// public method with the same name and parameter types. Returns 1 only if one is found; return
/// types are not compared. The name is exactly n_len bytes and needs no terminator.
/// </summary>
unsafe internal static uint _ClassImplementsMember(void*cType,void*iType, byte*name, uint n_len){

      Type
        classType = null,
        interfaceType = null;
      string
        memberName = null;
      System.Reflection.MethodInfo
        interfaceMember = null,
        classMember = null;
      System.Reflection.ParameterInfo[]
        parameters = null;
      System.Type[]
        parameterTypes =null;
      int
        i;

      classType = GetSavedType(null,cType);
      interfaceType = GetSavedType(null,iType);
      memberName = new string((sbyte*)name, 0, (int) n_len);

      System.Reflection.BindingFlags flags =
        System.Reflection.BindingFlags.Instance |
        System.Reflection.BindingFlags.Public |
        System.Reflection.BindingFlags.FlattenHierarchy;
      interfaceMember = interfaceType.GetMethod(memberName, flags);

      if (null != interfaceMember) {
        // Construct parameter type from interface member parameters
        parameters = interfaceMember.GetParameters();
        parameterTypes = new System.Type[parameters.Length];
        for(i=0;i< parameterTypes.Length; i++) {
          parameterTypes[i] = parameters[i].ParameterType;
        }
        classMember = classType.GetMethod(memberName, parameterTypes);
      }

      return ((uint) (null != classMember ? 1 : 0));
}


   /// <summary>
   /// Counts the bytes before the first zero byte.
   /// </summary>
   unsafe internal static uint symlen(byte *sp){
    uint n=0;
    while(*(sp++)!=0) n++;
    return(n);
   }

   /// <summary>
   /// The symbol's name is stored inline, starting at the Pocket's Value field, and ends at a zero
   /// byte. Each byte is mapped to a character through AV.ToUnicode.
   /// </summary>
   unsafe internal static string SymToString(Pocket *sym){
	int i;
	byte*sp=(byte*)&sym->Value;
	int n=(int) symlen(sp);
	char[]c= new char[n];
	for(i=0;i<n;i++){
	  char chr; 
	  byte b=*sp++;
	  chr=AV.ToUnicode(b);
	  c[i]=chr;
	}
	return new string(c);
    }

/// <summary>
/// For each dimension, this stores the bounds and writes the extent into p-&gt;Dims; for example,
/// bounds 1..5 give 5. elem is set to the lower bounds, which index the first element. lower,
/// upper, elem and p-&gt;Dims must each hold at least Rank entries.
/// </summary>
static unsafe void InitArrayBounds(Array a, Pocket *p, int[] lower, int[] upper, int[] elem){
	int r;
	int rank = a.Rank;
	for(r = 0; r < rank; r ++) {
	  upper[r] = a.GetUpperBound(r);
	  lower[r] = a.GetLowerBound(r);
	  p->Dims[r] = upper[r]+1-lower[r];
	  elem[r]=lower[r];
	}
}	 





/***************************************
 * ObjectToPock                        *
 *                                     *
 * Makes a Pocket from a CLR object.   *
 ***************************************/
  unsafe internal static Pocket * ObjectToPock(sTelsalinInterfaces *sdyalog, Object obj) {
    // Differs from ObjectToNewPock only by passing 1 instead of 0 to ValueToPock.
    return(ValueToPock(sdyalog, obj,1));

  }


  unsafe internal static Pocket * ObjectToNewPock(sTelsalinInterfaces *sdyalog, Object obj) {
    return(ValueToPock(sdyalog, obj,0));
  }


/************************************
 * Bound                            *
 *                                  *
 * Compute length of array.         *
 ************************************/
   unsafe internal static uint Bound(Pocket *p)
   {
      uint count;
      int i;

      count = 0;

      if (p != null)
      {
         if (p->Type.PER == 15 || p->Type.PER == 7)
         {
            count = 1;
            for (i=0; i<p->Type.NDIM; i++)
               count *= (uint)(p->Dims[i]);
         }
         else if (p->Type.ATYP == 0x58D5) /* SIMPLE_PROC */
         {
            count = 1;
         }
         else if(_IsFunction(p) != null) {
            count=1;
         }
      }
      return count;
   }

/***********************************
 * AVToString                      *
 *                                 *
 * Make a String from an AV array. *
 ***********************************/
unsafe internal static string AVToString(byte *buf, uint len) {
    uint i;
    byte avchar;
    ushort uchar;
    char[] c = null;

        c = new char[len];
        for (i = 0; i < len; i++) {
            avchar = *(buf + i);
            uchar = (ushort)AV.ToUnicode(avchar);
            c[i] = (char)uchar;
        }
        return (new string(c));

   }

   unsafe internal static string AVToString(byte *buf){
     return(AVToString(buf,gstrlen(buf)));
   }

   /// <summary>
   /// The character data starts immediately after the NDIM dimension entries. Type 0 is mapped
   /// through the AV table. Type 7 widens each byte directly to a char in U+0000–U+00FF. Types 1–6
   /// and unknown types give null, as does a null Pocket.
   /// </summary>
   unsafe internal static string PockToString(Pocket *p){
     uint i;
     char *cp;
     uint *up;
     byte *bp;
     int j;
     string temp;
     char[]c=null;
     System.Text.UTF32Encoding utf32=null;
     if (p != null) {

       uint l=Bound(p);
	switch(p->Type.ATYP){
	case 0:
	temp=AVToString((byte*)(p->Dims + p->Type.NDIM),Bound(p));
	break;
	case 7:
	 c = new char[l];
	 bp=(byte *)(p->Dims + p->Type.NDIM);
         for (i = 0; i < l; i++){
          c[i] = (char) *bp;
          bp++;
          }
         temp=new string(c);
	break;
	case 8: /* utf16 */
        cp = (char *)(p->Dims + p->Type.NDIM);
        temp= new string(cp,0,(int)l);
        break;
		case 9:
        // Each element is a 32-bit code point. Characters are counted first because a code point
        // above U+FFFF decodes to a surrogate pair; for example, three elements including one
        // emoji give 4 chars.
        j=0;
        utf32= new System.Text.UTF32Encoding();//2.71
        byte[]b;
        up = (uint *)(p->Dims + p->Type.NDIM);
        for (i = 0; i < l; i++) {
         b = System.BitConverter.GetBytes(*up);
			//this looping is needed because of .NET: it is not 
			//possible to find the length of the decoded string without
			//decoding it.
         j  +=utf32.GetCharCount(b) ;
         up += 1;
         }
         c = new char[j];
         up = (uint *)(p->Dims + p->Type.NDIM);
         for (i = 0,j=0; i < l; i++) {
         b = System.BitConverter.GetBytes(*up);
         j +=utf32.GetChars(b,0,4,c,j);//2.71
          up +=1;
          }
         temp=new string(c);
	break;
	case 1:
	case 2:
	case 3:
	case 4:
	case 5:
	case 6:
	default:
	temp=null;
	break;
         }

        return (temp);
     }/*P!==NULL*/
     return (null);
   }


   
/***********************************
 * SetBooleanElement               *
 *                                 *
 ***********************************/
   static void SetBooleanElement(Array array, int val, Int32[]elem, uint[] dims, int inc, int bools) {
      int i;
      int rank;
      byte v1;


     rank = dims.Length; 
     if (bools != 0) { 
      bool v1_bool = (0 != val);
      array.SetValue(v1_bool, elem); }
     else { 
        v1 = ((0 != val) ? (byte)1 : (byte)0); 
      array.SetValue(v1,elem); };

      if (inc != 0)
      { 
         elem[rank-1]=elem[rank-1]+1;
         for (i = rank-1; i >= 0; i--)
         {
            if (elem[i] >= dims[i])
            {
               elem[i-1]=elem[i-1]+1; 
               elem[i] = 0;
            }
         }
      }
   }

   


   /// <summary>
   /// A handle is a GCHandle pointer, and its Target is returned. Null is returned for a zero
   /// pointer, for a handle IsFreed reports as freed, or when FromIntPtr throws.
   /// </summary>
   unsafe internal static object GetSavedObject(void*i){
	object o=null;
     try{
       if((IntPtr)i!=IntPtr.Zero && !IsFreed(i)) {
          GCHandle gch=GCHandle.FromIntPtr((IntPtr)i);

          return ( gch.Target);
        }else{
          return (o);
         }
    }catch(System.Exception e){
    }
    return (o);
}				    
}
