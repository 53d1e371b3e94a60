// Lets the program's own DataWindow subclass (n_dwobject) and the tests reach the buffers.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("maxmis")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
