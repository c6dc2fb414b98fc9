/*
 * Holds one feature's name, id, state and action as an IComponentFeature; the setters are
 * internal, so only this assembly can fill them.
 */
using System.Xml.Serialization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Licensing.Common;
using System.Windows;

namespace Licensing.Bootstrapper
{
    public class Feature : IComponentFeature
    {
        public string Name { get; internal set; }
        public string Id { get; internal set; }
        public ComponentFeatureState FeatureState { get; internal set; }
        public ComponentFeatureAction FeatureAction { get; internal set; }
    }
}
