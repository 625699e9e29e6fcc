/*
 * Lists companies and creates new ones in the Company MongoDB collection through
 * RepositoryBaseMongo. The add form offers existing companies as choices, headed by a 'None' entry
 * with value 0. A valid post gets its CompanyId from NextId applied to the current maximum and
 * then redirects to the list.
 */
using DataMongo;
using MVCMongo.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MVCMongo.Controllers
{
    public class CompanyController : Controller
    {
        // GET: Company
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Company()
        {
            RepositoryBaseMongo cmp = new RepositoryBaseMongo("Company");
            var company = cmp.GetAll<Company>();
            return View(company);
        }
        public ActionResult CompanyAdd()
        {
            RepositoryBaseMongo cmp = new RepositoryBaseMongo("Company");
            Company com = new Company();
            com.ProductServiceCategoryList = new List<SelectListItem>();
            var company = cmp.GetAll<Company>();
            // Existing companies become dropdown items with CompanyId as value and CompanyName as
            // text. 'None' is inserted at index 0 so it appears first.
            com.ProductServiceCategoryList = new SelectList(company, "CompanyId", "CompanyName").ToList();
            com.ProductServiceCategoryList.Insert(0, new SelectListItem { Text = "None", Value = "0" });
            return View(com);
        }

        [HttpPost]
        public ActionResult CompanyAdd(Company company)
        {

            if (ModelState.IsValid)
            {
                RepositoryBaseMongo cmp = new RepositoryBaseMongo("Company");
                int companyId = 0;
                var list = cmp.GetAll<Company>().ToList();
                if (list.Any())
                {
                    companyId = list.Max(x => x.CompanyId);
                }

                // The largest CompanyId, or 0 when the collection is empty, is passed to NextId,
                // and its result becomes the new id.
                companyId = cmp.NextId(companyId);

                company.CompanyId = companyId;
                cmp.InsertOrUpdate(company);
                return RedirectToAction("Company");
            }
            // On invalid input the GET action rebuilds the form with a fresh Company and list. The
            // posted values and validation errors still reach the view through ModelState.
            return CompanyAdd();
        }
    }
}
