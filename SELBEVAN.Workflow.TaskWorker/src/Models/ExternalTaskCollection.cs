/*
 * Holds handler types in a plain list; registering a type twice adds a duplicate, which makes the
 * worker's topic lookup throw.
 */
using SELBEVAN.Workflow.TaskWorker.Interfaces;
using System;
using System.Collections.Generic;

namespace SELBEVAN.Workflow.TaskWorker.Models
{
    public class ExternalTaskCollection : IExternalTaskCollection
    {
        public void Register<T>() where T : IExternalTaskHandler
        {
            Types.Add(typeof(T));
        }

        public List<Type> Types { get; set; } = new List<Type>();
    }
}
