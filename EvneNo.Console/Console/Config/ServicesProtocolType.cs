/*
 * Protocol choice for services: HTTP, HTTPS, or both.
 */
namespace EvneNo.Console.Config {
  public enum ServicesProtocolType {
    Http,
    Https,
    Both
  }
}
