/*
 * Declares a contract with one parameterless, void method, Start.
 */
namespace Jalmevik.Forest.Tiger {
    interface IBasicModule {
        void Start();
    }
}
