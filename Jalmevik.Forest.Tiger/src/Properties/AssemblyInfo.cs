// The tests reach the program's internal classes (Program, w_main_chrome); the build makes no assembly info of its own.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
