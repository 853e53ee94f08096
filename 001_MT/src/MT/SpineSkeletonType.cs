/*
 * Spine skeleton use: None is 0, Animation is 1 and Graphic is 2.
 */
namespace MT {
    public enum SpineSkeletonType {
        None,
        Animation,
        Graphic,
    }
}
